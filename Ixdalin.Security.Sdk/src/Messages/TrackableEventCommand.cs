/*
 * Panel message implementing ITrackableEventCommand. TrackingId stays zero until a caller assigns
 * one.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class TrackableEventCommand : PanelMessageBase, ITrackableEventCommand
    {
        public long TrackingId { get; set; }

        public TrackableEventCommand(int sessionId) : base(sessionId)
        {
        }
    }
}
