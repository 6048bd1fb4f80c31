/*
 * Describes what one panel model can hold: how many areas, cameras, control centres, doors, points
 * and outputs it has, and where its onboard outputs start. The output total, the relay addresses
 * and the support flags are derived from those counts.
 */
namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class PanelTypeFeatures
    {
        public int NumberOfAreas { get; internal set; }
        public int NumberOfCameras { get; internal set; }
        public int NumberOfControlCenters { get; internal set; }
        public int NumberOfDoors { get; internal set; }
        public int NumberOfOnboardOutputs { get; internal set; }
        public int NumberOfOffboardOutputs { get; internal set; }
        /// <summary>
        /// Adds the onboard and offboard counts. For example, 3 onboard and 50 offboard give 53.
        /// </summary>
        public int NumberOfOutputs { get { return NumberOfOffboardOutputs + NumberOfOnboardOutputs; } }
        public int OnboardOutputStartNumber { get; internal set; }
        public int NumberOfPoints { get; internal set; }
        public bool HasRelaysABC { get; internal set; }
        /// <summary>
        /// The three relay addresses follow on from OnboardOutputStartNumber. A start of 253 gives
        /// 253, 254 and 255, and a start of 1 gives 1, 2 and 3.
        /// </summary>
        public int RelayAAddress { get { return OnboardOutputStartNumber; } }
        public int RelayBAddress { get { return OnboardOutputStartNumber + 1; } }
        public int RelayCAddress { get { return OnboardOutputStartNumber + 2; } }

        /// <summary>
        /// True only for a positive count, so a model with NumberOfCameras 0 reports no camera
        /// support.
        /// </summary>
        public bool SupportsCameras
        {
            get { return NumberOfCameras > 0; }
        }

        public bool SupportsDoors
        {
            get { return NumberOfDoors > 0; }
        }
    }
}
