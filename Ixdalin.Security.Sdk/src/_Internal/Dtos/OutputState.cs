namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// This class provides the current state of an Output (relay) that the panel supports.
    /// </summary>
    internal class OutputState
    {
        /// <summary>
        /// Constructs an instance of <c>OutputState</c> with the given values.
        /// </summary>
        /// <param name="number">The number of this output</param>
        /// <param name="isOn">The current state of this output</param>
        public OutputState(int number, bool isOn)
        {
            // Stores the output number as given, with no range check against the panel's output
            // count.
            Number = number;
            // True means the relay is currently on.
            IsOn = isOn;
        }

        /// <summary>
        /// Gets the Output (relay) Number
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Gets the current state of this output
        /// </summary>
        public bool IsOn { get; set; }
    }
}
