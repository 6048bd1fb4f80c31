/*
 * Panel message carrying a count and a threshold for one session. Both are stored as given, with
 * no check between them.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class OutstandingReguestsChangedEvent : PanelMessageBase
    {
        public OutstandingReguestsChangedEvent(int sessionId, int threshold, int count): base(sessionId)
        {
            Threshold = threshold;
            Count = count;
        }

        public int Threshold { set; get; }
        public int Count { set; get; }
    }
}
