namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// SDK Profile entity language.
    /// </summary>
    public enum Languages
    {
        /// <summary>
        /// The primary language
        /// </summary>
        Primary = 0,
        /// <summary>
        /// The secondary language
        /// </summary>
        Secondary
    }
}
