/*
 * Defines the fixed set of panel-initiated event types as static instances of an enumeration
 * class, with ids 0 through 12, each having a display name and a byte count per entry. Event log
 * entries are the only type marked as variable length, and confidence messages carry a count of
 * zero. The private constructor passes the id and name to the base class, and object initializers
 * then set the two extra properties.
 */
using Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Enumerations
{
    public class PanelInitiatedEventTypes : Enumeration
    {
        /// <summary>
        /// Set for each instance, from 0 for confidence messages up to 25 for event log entries.
        /// </summary>
        public int BytesPerEntry { get; set; }

        public bool IsVariableLength { get; set; }

        /// <summary>
        /// Leaves the id and name to the base class's parameterless constructor; BytesPerEntry
        /// stays 0 and IsVariableLength stays false unless a caller sets them.
        /// </summary>
        public PanelInitiatedEventTypes()
        {

        }

        private PanelInitiatedEventTypes(int id, string name) : base(id, name)
        {
        }

        public static readonly PanelInitiatedEventTypes ConfidenceMessages = new PanelInitiatedEventTypes(0, "Confidence Messages") {BytesPerEntry = 0};
        public static readonly PanelInitiatedEventTypes AlarmMemorySummaryState = new PanelInitiatedEventTypes(1, "Alarm Memory Summary State") {BytesPerEntry = 3};
        /// <summary>
        /// This is the only entry with IsVariableLength true; every other type keeps the default
        /// false.
        /// </summary>
        public static readonly PanelInitiatedEventTypes EventLogEntries = new PanelInitiatedEventTypes(2, "Event Log Entries") { BytesPerEntry = 25, IsVariableLength = true};
        public static readonly PanelInitiatedEventTypes ConfigurationChangeState = new PanelInitiatedEventTypes(3, "Configuration Change State") { BytesPerEntry = 4};
        public static readonly PanelInitiatedEventTypes AreaOnOffState = new PanelInitiatedEventTypes(4, "Area On/Off State") { BytesPerEntry = 3};
        public static readonly PanelInitiatedEventTypes AreaReadyState = new PanelInitiatedEventTypes(5, "Area Ready State") { BytesPerEntry = 5};
        public static readonly PanelInitiatedEventTypes OutputState = new PanelInitiatedEventTypes(6, "Output State") { BytesPerEntry = 3};
        public static readonly PanelInitiatedEventTypes PointState = new PanelInitiatedEventTypes(7, "Point State") { BytesPerEntry = 3 };
        public static readonly PanelInitiatedEventTypes DoorState = new PanelInitiatedEventTypes(8, "Door State") { BytesPerEntry = 3 };
        public static readonly PanelInitiatedEventTypes RequestWalkTestType = new PanelInitiatedEventTypes(9, "Request Walk Test Type") { BytesPerEntry = 5};
        public static readonly PanelInitiatedEventTypes PanelSystemStatus = new PanelInitiatedEventTypes(10, "Panel System Status Type") { BytesPerEntry = 5};
        public static readonly PanelInitiatedEventTypes WirelessLearnMode = new PanelInitiatedEventTypes(11, "Wireless Learn Mode Type") { BytesPerEntry = 6};
        public static readonly PanelInitiatedEventTypes PointExtendedState = new PanelInitiatedEventTypes(12, "Point Extended State Type") { BytesPerEntry = 10 };
    }
}
