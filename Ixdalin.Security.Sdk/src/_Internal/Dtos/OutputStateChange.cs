namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// This struct contains information about a change in output state as supplied by the panel
    /// </summary>
    internal class OutputStateChange
    {
        /// <summary>
        /// the physical output number
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// the new output state
        /// </summary>
        public bool IsOn { get; set; }
    }
}
