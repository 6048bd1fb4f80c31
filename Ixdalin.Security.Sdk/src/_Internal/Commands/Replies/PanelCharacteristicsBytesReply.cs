/*
 * Reply pairing the command that produced it with a PanelCharacteristicsBytes object, which the
 * constructor creates, so the property is non-null right after construction until a caller
 * replaces it.
 */
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class PanelCharacteristicsBytesReply : IPanelReply
    {
        public PanelCharacteristicsBytesReply(ICommand command)
        {
            Command = command;
            PanelCharacteristicsBytes = new PanelCharacteristicsBytes();
        }

        public PanelCharacteristicsBytes PanelCharacteristicsBytes { get; set; }

        public override string ToString() => $"{nameof(PanelCharacteristicsBytes)}: {PanelCharacteristicsBytes}";

        public ICommand Command { get; private set; }
    }
}
