/*
 * Describes what a connected panel supports: counts of areas, cameras, control centers, doors,
 * outputs and points, capability flags and the automation protocol version. Most setters are
 * internal, so values are filled inside the SDK and are read-only to outside callers;
 * SupportsUserManagement and OutstandingPanelRequestThreshold are the two properties with public
 * setters.
 */
using Ixdalin.Core;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class Features 
    {
        public int NumberOfAreas { get; internal set; }
        public int NumberOfCameras { get; internal set; }
        public int NumberOfControlCenters { get; internal set; }
        public int NumberOfDoors { get; internal set; }
        public int NumberOfOnboardOutputs { get; internal set; }
        public int NumberOfOffboardOutputs { get; internal set; }
        /// <summary>
        /// Computed on every read rather than stored; with 8 onboard and 16 offboard outputs it
        /// yields 24.
        /// </summary>
        public int NumberOfOutputs => NumberOfOffboardOutputs + NumberOfOnboardOutputs;
        public int OnboardOutputStartNumber { get; internal set; }
        public int NumberOfPoints { get; internal set; }
        /// <summary>
        /// Camera and door support are derived from the counts, so a count of zero means
        /// unsupported and there is no separate flag to set.
        /// </summary>
        public bool SupportsCameras => NumberOfCameras > 0;
        public bool SupportsDoors => NumberOfDoors > 0;
        public bool ReportsAlarms { get; internal set; }
        public bool SupportsStayArming { get; internal set; }
        public bool SupportsAreaTextCrcs { get; internal set; }
        public bool SupportsCameraTextCrcs { get; internal set; }
        public bool SupportsDoorTextCrcs { get; internal set; }
        public bool SupportsOutputTextCrcs { get; internal set; }
        public bool SupportsPointTextCrcs { get; internal set; }
        public bool SupportsBatchCommands { get; internal set; }
        public bool SupportsUserBasedLogin { get; internal set; }
        public bool SupportsPies { get; internal set; }
        public bool SupportsUserTextCrcs { get; internal set; }
        public IxdalinVersion AutomationProtocolVersion { get; internal set; }
        public bool SupportsUserManagement { get; set; }
        public int OutstandingPanelRequestThreshold { get; set; }
    }
}
