namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for User
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets the index of the user.
        /// </summary>
        /// <value>
        /// The index of the user.
        /// </value>
        public int UserIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; set; }
    }
}
