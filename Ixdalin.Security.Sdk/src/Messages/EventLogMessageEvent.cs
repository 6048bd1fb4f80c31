/*
 * Event for one event-log entry; the constructor takes only the session id, so the entry's fields
 * are filled through public setters after construction.
 */
using System;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class EventLogMessageEvent : PanelMessageBase
    {
        public EventLogMessageEvent(int sessionId) : base(sessionId)
        {
        }

        public int EventId { get; set; }
        public int EventLogNumber { get; set; }
        public int AreaNumber { get; set; }
        public int Param1 { get; set; }
        public int Param2 { get; set; }
        public int Param3 { get; set; }
        public DateTime TimeStamp { get; set; }
        public string ContactId { get; set; }
        public string LogMessage { get; set; }

        /// <summary>
        /// The summary leaves out EventId and the three Param values; it shows log number, area,
        /// timestamp, contact id and message.
        /// </summary>
        public override string ToString() =>
            $"EventLogNumber: {EventLogNumber}, AreaNumber: {AreaNumber}, TimeStamp: {TimeStamp}, ContactId: {ContactId}, LogMessage: {LogMessage}";
    }
}
