/*
 * Event pairing an area's previous and new arm state with its previous and new ready-to-arm flag,
 * so one message carries both sides of a transition.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class AreaArmStateEvent : PanelMessageBase
    {
        public int AreaNumber { get; set; }
        public AreaArmingStates PreviousAreaArmState { get; set; }
        public bool PreviousReadyToArm { get; set; }
        public AreaArmingStates NewAreaArmState { get; set; }
        public bool NewReadyToArm { get; set; }


        /// <summary>
        /// Arguments come as previous state, previous ready flag, new state, new ready flag;
        /// swapping the pairs would invert the reported transition.
        /// </summary>
        public AreaArmStateEvent(int sessionId, int areaNumber,
            AreaArmingStates previousAreaArmState, bool previousReadyToArm, AreaArmingStates newAreaArmState,
            bool newReadyToArm) : base(sessionId)
        {
            AreaNumber = areaNumber;
            PreviousAreaArmState = previousAreaArmState;
            PreviousReadyToArm = previousReadyToArm;
            NewAreaArmState = newAreaArmState;
            NewReadyToArm = newReadyToArm;
        }
    }
}
