/*
 * Command requesting the stored record of one panel user, identified by user number.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class GetPanelUserCommand : PanelMessageBase
    {
        public int UserNumber { get; set; }

        public GetPanelUserCommand(int sessionId, int userNumber) : base(sessionId)
        {
            UserNumber = userNumber;
        }
    }
}
