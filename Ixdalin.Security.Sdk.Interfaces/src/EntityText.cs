namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for Entity Text Definition
    /// </summary>
    public class EntityText
    {
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public int Number { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        /// <seealso cref="Languages" />
        public Languages Language { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }
    }
}
