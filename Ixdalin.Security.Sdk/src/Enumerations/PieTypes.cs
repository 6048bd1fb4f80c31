namespace Ixdalin.Security.Sdk.Enumerations {
    /// <summary>
    /// So as to decrease network bandwidth, panel event groups are numbered with a one byte value.
    /// </summary>
    public enum PieTypes {
        /// <summary>Confidence is the term used to describe panel initiated messages used for the
        /// purpose of keeping the session open.</summary>
        ConfidenceMessage = 0x00,


        /// <summary>Alarm memory summary state messages.</summary>
        AlarmMemorySummaryState = 0x01,


        /// <summary>Event log entries.</summary>
        EventLogEntries = 0x02,


        /// <summary>A configuration change has been detected in the panel.</summary>
        ConfigurationChanged = 0x03,


        /// <summary>One or more areas have changed their state.</summary>
        AreaArmState = 0x04,


        /// <summary>One or more areas have changed their state from Not Ready To Arm to Ready To
        /// Arm, or vice versa.</summary>
        AreaReadyState = 0x05,


        /// <summary>One or more outputs have changed state.</summary>
        OutputState = 0x06,


        /// <summary>One or more points have changed state.</summary>
        PointState = 0x07,


        /// <summary>One or more doors have changed their state.</summary>
        DoorState = 0x08,


        /// <summary>A walk test command was received.</summary>
        WalkTestState = 0x09,


        /// <summary>The panel system state has changed.</summary>
        PanelSystemState = 0x0A,


        /// <summary>Changes to wireless learn mode.</summary>
        WirelessLearnMode = 0x0B,


        /// <summary>Extended point state information.</summary>
        PointExtendedState = 0x0C
    }
}
