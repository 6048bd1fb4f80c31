/*
 * Carries one request for an entity's text: the entity type, the language, the entity number and
 * the cached text to put into the reply. Equality and hashing use only the type, language and
 * number, so two requests that differ only in cached text are equal and hash alike.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class EntityTextFunction : IFunction<Commands.Replies.EntityTextReply>
    {
        public EntityTextFunction(EntityTextTypes entityTextType)
        {
            EntityTextType = entityTextType;
        }

        public EntityTextTypes EntityTextType { get; set; }
        public Languages Language { get; set; }
        public int EntityNumber { get; set; }
        public string CachedText { get; set; }

        public override string ToString()
        {
            return $"EntityTextType: {EntityTextType}, Language: {Language}, EntityNumber: {EntityNumber}";
        }

        protected bool Equals(EntityTextFunction other)
        {
            return EntityTextType == other.EntityTextType && Language == other.Language && EntityNumber == other.EntityNumber;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check stops a derived instance from comparing equal to a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((EntityTextFunction) obj);
        }

        public override int GetHashCode()
        {
            // The fields are combined by multiplying by 397 and XOR-ing. For example, values 1, 2
            // and 5 give (1*397 ^ 2) = 399, then 399*397 = 158403, then 158403 ^ 5 = 158406.
            return ((int) EntityTextType * 397 ^ (int) Language) * 397 ^ EntityNumber;
        }
    }
}
