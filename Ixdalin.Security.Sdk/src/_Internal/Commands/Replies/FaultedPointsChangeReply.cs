using System.Collections;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class FaultedPointsChangeReply : IPanelReply
    {
        public FaultedPointsChangeReply ( ICommand command )
        {
            Command = command;
        }

        /// <summary>
        /// The complete BitArray of faulted points on the panel
        /// </summary>
        public BitArray NewFaultedPoints { get; set; }

        /// <summary>
        /// The bit array of points where the bit representing the point's number is set because it changed.
        /// </summary>
        public BitArray ChangedFaultedPoints { get; set; }

        public ICommand Command { get; set; }
    }
}
