namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Class for a point area definition
    /// </summary>
    public class PointArea
    {
        /// <summary>
        /// Gets or sets the point number.
        /// </summary>
        /// <value>
        /// The point number.
        /// </value>
        public int PointNumber { get; set; }

        /// <summary>
        /// Gets or sets the area number.
        /// </summary>
        /// <value>
        /// The area number.
        /// </value>
        public int AreaNumber { get; set; }
    }
}
