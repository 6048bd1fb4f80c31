/*
 * Extends a command with a tracking id plus the times it was sent and answered.
 */
using System;

namespace Ixdalin.Security.Sdk._Internal.Commands {
    internal interface ITrackableCommand : ICommand {
        long TrackingId { get; set; }
        DateTime SentToPanelAt { get; set; }
        DateTime ReceivedReplyFromPanelAt { get; set; }
    }
}
