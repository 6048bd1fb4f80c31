using System;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    /// <summary>
    ///     Message indicating the time at which the event is sent out to COM625.
    /// </summary>
    public class TimingEventSentToPanelAt
    {
        /// <summary>
        /// RequestId pairs this with the reply timing message carrying the same id.
        /// </summary>
        public long RequestId { set; get; }
        public DateTime SentToPanelAt { get; set; }
    }

    /// <summary>
    ///     Message indicating the time at which the time is received from COM625.
    /// </summary>
    public class TimingEventReceivedReplyFromPanelAt
    {
        /// <summary>
        /// Subtracting SentToPanelAt for the same RequestId gives the panel round trip.
        /// </summary>
        public long RequestId { set; get; }
        public DateTime ReceivedReplyFromPanelAt { get; set; }
    }
}
