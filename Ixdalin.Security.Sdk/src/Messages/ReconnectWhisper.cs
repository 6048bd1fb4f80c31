/*
 * Internal holder of a session id and a list of requested events. ToString prints the id and only
 * the count of events.
 */
#region

using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;

#endregion

namespace Ixdalin.Security.Sdk.Messages
{
    internal class ReconnectWhisper
    {
        public int SessionId { get; set; }
        public List<RequestedEvent> RequestedEvents { get; set; }

        public override string ToString()
        {
            return $"{nameof(SessionId)}: ,<{SessionId}>, {nameof(RequestedEvents)}: {RequestedEvents.Count}";
        }
    }
}
