/*
 * Panel command that sets one watch mode state for a list of areas. The constructor takes the area
 * list before the state.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SetWatchModeStateCommand : PanelMessageBase
    {
        public WatchModeStates WatchModeState { get; set; }
        public List<int> AreaNumbers { set; get; }

        public SetWatchModeStateCommand(int sessionId, List<int> areaNumbers, WatchModeStates watchModeState) : base(sessionId)
        {
            WatchModeState = watchModeState;
            AreaNumbers = areaNumbers;
        }
    }
}
