using System.Collections;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    /// <summary>
    /// Bypass state of points after a change, as bit arrays indexed by point number.
    /// </summary>
    internal class BypassedPointsChangeReply : IPanelReply
    {
        public BypassedPointsChangeReply ( ICommand command )
        {
            // Both arrays stay null until the reply is decoded.
            Command = command;
        }

        /// <summary>
        /// The complete BitArray of bypassed points on the panel
        /// </summary>
        public BitArray NewBypassedPoints { get; set; }

        /// <summary>
        /// The bit array of points where the bit representing the point's number is set because it changed.
        /// </summary>
        public BitArray ChangedBypassedPoints { get; set; }

        public ICommand Command { get; set; }
    }
}
