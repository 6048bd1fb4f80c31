/*
 * Reply holding raw subscription bytes for its command; the constructor leaves the byte array
 * unset.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class SubscriptionsReply : IPanelReply
    {
        public SubscriptionsReply(ICommand command) => Command = command;

        public ICommand Command { get; private set; }
        public byte[] SubscriptionBytes { get; set; }
    }
}
