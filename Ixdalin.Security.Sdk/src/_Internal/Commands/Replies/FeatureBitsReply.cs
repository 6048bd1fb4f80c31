/*
 * Pairs a command with the raw feature bit bytes the panel returned, and keeps them undecoded.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class FeatureBitsReply : IPanelReply
    {
        public FeatureBitsReply(ICommand command)
        {
            Command = command;
        }

        public byte[] FeatureBits { get; set; }

        public override string ToString ()
        {
            // Reads FeatureBits.Length, so FeatureBits must be assigned before this is called or
            // it throws a NullReferenceException.
            return string.Format ( "{0}: {1} bytes", "FeatureBitsReply", FeatureBits.Length );
        }

        public ICommand Command { get; }
    }
}
