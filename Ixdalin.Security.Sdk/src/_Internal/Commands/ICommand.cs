/*
 * Describes one panel command from creation to reply: the bytes to send, their command type and
 * transaction id, the reply queue it belongs to, and the reply bytes, response type, result and
 * reply type filled in alongside.
 */
using System;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands {
    internal interface ICommand {
        int SessionId { get; }
        byte[] CommandBytes { get; }
        /// <summary>
        /// A function rather than a string, so display text is built only when something calls it.
        /// </summary>
        Func<string> CommandBytesForDisplay { get; }
        string CommandDescription { get; }
        CommandTypes CommandType { get; }
        string TransactionId { get; set; }
        ActionResults? ActionResult { get; set; }
        IReplyQueue<ICommand> ReplyQueue { get; set; }
        byte[] ReplyBytes { get; set; }
        int ReplyLength { get; }
        ResponseTypes ResponseType { get; }
        int NumberOfResponses { get; set; }
        byte[] ReplyData { get; }
        string ReplyDescription { get; }
        /// <summary>
        /// Settable async decoder whose result is typed as object, so callers cast it to the reply
        /// they expect.
        /// </summary>
        Func<System.Threading.Tasks.Task<object>> DecodeReply { get; set; }
        CommandTypes ReplyType { get; }
    }
}
