// Stand-in for the Enumerations package's Enumeration base class, which no registry here serves:
// a class whose public static readonly fields of its own type are its values.
using System.Linq;
using System.Reflection;

namespace Enumerations
{
    public abstract class Enumeration
    {
        protected Enumeration()
        {
        }

        protected Enumeration(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        public override string ToString() => Name;

        /// <summary>The value of T whose Id is the given value, or null when T has none.</summary>
        public static T FindByValue<T>(int value) where T : Enumeration
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(T))
                .Select(f => (T)f.GetValue(null))
                .FirstOrDefault(e => e.Id == value);
        }
    }
}
