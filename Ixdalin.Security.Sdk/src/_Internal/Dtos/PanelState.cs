/*
 * Holds the status flags and states read from the panel. Most setters are internal, so only this
 * assembly fills them. The boolean flags default to false and InfoReceivedTime to
 * DateTime.MinValue.
 */
using Ixdalin.Core.Enumerations;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// This struct width all panel state read performed
    /// </summary>
    internal class PanelState
    {
        /// <summary>
        /// Sets the battery, AC and event log states to Unknown so they differ from a real reading
        /// until one arrives.
        /// </summary>
        public PanelState ()
        {
            PanelBatteryState = BatteryStates.Unknown;
            PanelAcState = PowerStates.Unknown;
            EventLogState = EventLogStates.Unknown;
        }

        public PanelFirmwareVersion FirmwareVersion { get; internal set; }
        /// <summary>
        /// Formats FirmwareVersion on every read, so the string always follows the current version.
        /// </summary>
        public string FirmwareVersionString { get { return FirmwareVersion.ToString (); } }
        public ProductIds ProductId { get; internal set; }
        public bool DualPhoneLines { get; internal set; }
        public bool PanelInResetMode { get; internal set; }
        public bool D5200Responding { get; internal set; }
        /// <summary>
        /// Unlike its siblings, this setter is public.
        /// </summary>
        public EventLogStates EventLogState { get; set; }
        public bool PointBusFailure { get; internal set; }
        public bool ValidLocalAccess { get; internal set; }
        public bool RfReceiverTrouble { get; internal set; }
        public bool FailedToCallRps { get; internal set; }
        public bool UserCodeTamper { get; internal set; }
        public bool SdiDeviceFailure { get; internal set; }
        public bool ReceiverCommunicationFailure { get; internal set; }
        public PowerStates PanelAcState { get; internal set; }
        public BatteryStates PanelBatteryState { get; internal set; }
        public bool ParameterCheckSumFailure { get; internal set; }
        public bool PhoneLineFailure { get; internal set; }
        public bool ExtraRfPoint { get; internal set; }
        public System.DateTime InfoReceivedTime { get; internal set; }
    }
}
