/*
 * Extends Command with a tracking id and timestamps for sending and for receiving the reply. The
 * constructor only passes its arguments to the base, so reply parsing still happens in Command's
 * ReplyBytes setter.
 */
using System;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Commands
{
    internal class TrackableCommand : Command, ITrackableCommand
    {
        public TrackableCommand(string commandDescription, CommandTypes commandType, int sessionId)
            : base(commandDescription, commandType, sessionId)
        {}

        /// <summary>
        /// The tracking ID to uniquely inetify this request
        /// </summary>
        public long TrackingId { get; set; }

        /// <summary>
        /// Both timestamps hold DateTime.MinValue until the caller sets them.
        /// </summary>
        public DateTime SentToPanelAt { get; set; }
        public DateTime ReceivedReplyFromPanelAt { get; set; }
    }
}
