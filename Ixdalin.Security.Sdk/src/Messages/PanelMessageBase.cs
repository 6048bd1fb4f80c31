/*
 * Abstract base for panel messages. It stores the session id passed to its constructor.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public abstract class PanelMessageBase
    {
        public PanelMessageBase(int sessionId)
        {
            SessionId = sessionId;
        }

        public int SessionId { set; get; }
    }
}
