using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    /// <summary>
    ///     Base class for messages which need to be tracked.
    /// </summary>
    public class TrackableBase : PanelMessageBase, ITrackablePanelCommand
    {
        /// <summary>
        /// TrackingId is set after construction, so a new message starts at zero until one is
        /// assigned.
        /// </summary>
        public TrackableBase(int sessionId)
            : base(sessionId)
        {
        }

        /// <summary>
        ///     Tracking Id, sequence number used for identifying the correct responses from the upload stream.
        /// </summary>
        public long TrackingId { get; set; }
    }
}
