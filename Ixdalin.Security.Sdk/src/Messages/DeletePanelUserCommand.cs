/*
 * Command asking the panel to delete the user identified by the given user number in this session.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class DeletePanelUserCommand : PanelMessageBase
    {
        public int UserNumber { get; set; }

        public DeletePanelUserCommand(int sessionId, int userNumber)
            : base(sessionId)
        {
            UserNumber = userNumber;
        }
    }
}
