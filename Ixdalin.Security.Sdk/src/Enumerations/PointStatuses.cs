namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// Represents whether the point is short, open, normal etc.  This enumeration indicates the
    /// physical state of the point, typically as read by a sensor or other device.  This is not a
    /// point's logical state.  A point's logical state takes in account zone type, current
    /// bypassed state, etc
    /// </summary>
    public enum PointStatuses {
        /// <summary>Not assigned.</summary>
        Unassigned = 0,


        /// <summary>Point is short.</summary>
        Short,


        /// <summary>Point is open.</summary>
        Open,


        /// <summary>Point is normal.</summary>
        Normal,


        /// <summary>Point is missing.</summary>
        Missing,


        /// <summary>SDI2 RX2.</summary>
        Rx2,


        /// <summary>SDI RX3.</summary>
        Rx3,


        /// <summary>Unknown.</summary>
        Unknown = 0xFF
    }
}
