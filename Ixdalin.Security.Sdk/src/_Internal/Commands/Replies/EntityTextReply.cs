/*
 * Holds one piece of entity text that the panel returns, keyed by text type, number and language,
 * next to a locally cached copy of that text.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class EntityTextReply : IPanelReply
    {
        private string _cachedText;

        public EntityTextReply ( ICommand command )
        {
            Command = command;
        }

        public EntityTextTypes EntityTextType { get; set; }
        public int Number { get; set; }
        public Languages Language { get; set; }
        public string PanelText { get; set; }

        /// <summary>
        /// The getter turns a null backing field into string.Empty, so readers and ToString always
        /// get a string. This holds even after null is assigned, because null is stored but read
        /// back as empty.
        /// </summary>
        public string CachedText
        {
            get
            {
                return _cachedText ?? string.Empty;
            }
            set
            {
                _cachedText = value;
            }
        }

        /// <summary>
        /// The command that this reply is for
        /// </summary>
        public ICommand Command { get; private set; }

        public override string ToString ()
        {
            return string.Format ( "EntityTextType: {0}, Number: {1}, Language: {2}, Text: {3}, CachedText: {4}", EntityTextType, Number, Language, PanelText, CachedText );
        }
    }
}
