/*
 * Hands out a reply queue of commands, the type that ICommand.ReplyQueue holds.
 */
using Ixdalin.Security.Sdk._Internal.Commands;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IReplyQueueFactory {
        IReplyQueue<ICommand> GetReplyQueue();
    }
}
