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
        // Other names the SDK gives the primary language (language byte 0).
        No = Primary,
        NoLanguageValue = Primary,
        English = Primary,
        English_USA = Primary,
        enUS = Primary,
        /// <summary>
        /// The secondary language
        /// </summary>
        Secondary
    }
}
