/*
 * ISessionLog implementation whose send, reply and clear methods do nothing, so calls cost no
 * output. SessionId is only stored.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Logging
{
    public class NullSessionLogger : ISessionLog
    {
        public void LogSend(string command, string description)
        {
        }

        public void LogReply(string reply, string description)
        {
        }

        public void Clear()
        {
        }

        public int SessionId { get; set; }
    }
}
