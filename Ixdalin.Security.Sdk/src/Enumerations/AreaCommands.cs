namespace Ixdalin.Security.Sdk.Enumerations
{
    // Commands that can be applied to one or more areas to manipulate their
    // arming status.
    // Note: future protocol revisions may define additional enum values; but note
    //       that current values will never change.
    // Semantics (the numeric value) of the opcode are defined by
    //  Execute/Automation Command protocol.
    public enum AreaCommands
    {
        /// <summary>
        /// Disarm command. Requires Disarm User authority.
        /// No exit delays are applied.
        /// The normal entry delay shall be applied unless the ‘Override as Non-Delayed’ 
        /// attribute is set.
        /// </summary>
        Disarm = 0x01,

        /// <summary>
        /// Master Instant Arm command. Requires AllOnInstant User authority.
        /// All Areas in the MAX Ac are armed.
        /// No exit or entry delays shall be applied
        /// </summary>
        AllOnInstant = 0x02,

        /// <summary>
        /// Master Delayed Arm command. Requires AllOnInstant or AllOnDelay
        /// User authority.
        /// All Areas in the MAX Ac are armed.
        /// Normal exit and entry delays shall be applied.
        /// </summary>
        AllOnDelay = 0x03,

        /// <summary>
        /// Perimeter Instant Arm command. Requires PartialOnInstant User authority.
        /// All Areas in the PART1 arming set are armed. Applies to areas in other
        /// arming sets.
        /// No exit or entry delays shall be applied
        /// </summary>
        PartOnInstant = 0x04,

        /// <summary>
        /// Perimeter Delayed Arm command. Requires PartialOnInstant or User
        /// authority.
        /// All Areas in the PART1 arming set are armed. Applies to areas in other
        /// arming sets.
        /// Normal exit and entry delays shall be applied.
        /// </summary>
        PartOnDelay = 0x05,

        /// <summary>
        /// Force All Arm command. Requires ForceArm User authority.
        /// Disarmed Areas in the MAX Area arming set are Force Armed (i.e.
        /// alarms suppressed).
        /// Exit delays shall be applied.
        /// The area arming status shall indicate delayed while in the exit delay.
        /// Entry delay is never applied.
        /// Beeping in area keypads sounded according to ‘Delay Output Option’
        /// attribute.
        /// </summary>
        ForceAllOnDelay = 0x06,

        /// <summary>
        /// Force All Arm command. Requires ForceArm User authority.
        /// Disarmed Areas in the MAX Area arming set are Force Armed (i.e.
        /// alarms suppressed).
        /// No exit and entry delays are applied. This command is rejected if the
        /// current state of MAX is 'Exit Delay' or it would result in a MAX
        /// 'Alarm'.
        /// </summary>
        ForceAllOnInstant = 0x07,

        /// <summary>
        /// Force Perimeter arm command. Requires ForceArm User authority.
        /// Disarmed Areas in the PART1 arming set are Force Armed (i.e.
        /// alarms suppressed).
        /// Exit delays shall be applied.
        /// The area arming status shall indicate delayed while in the exit delay.
        /// Entry delay is never applied.
        /// Beeping in area keypads sounded according to ‘Delay Output Option’
        /// attribute.
        /// </summary>
        ForcePartOnDelay = 0x08,
        /// <summary>
        /// Force Perimeter arm command. Requires ForceArm User authority.
        /// Disarmed Areas in the PART1 arming set are Force Armed (i.e.
        /// alarms suppressed).
        /// No exit and entry delays are applied. This command is rejected if the
        /// current state of MAX is 'Exit Delay' or it would result in a MAX
        /// 'Alarm'.
        /// </summary>
        ForcePartOnInstant = 0x09,

        /// <summary>
        /// Values are protocol opcodes; 0x0B and 0x0E are unassigned here and the order is not
        /// numeric.
        /// </summary>
        StayOneArm = 0x0A,
        ForceStayOneArm = 0x0D,
        AwayArm = 0x0C,
        ForceAwayArm = 0x0F
    }
}
