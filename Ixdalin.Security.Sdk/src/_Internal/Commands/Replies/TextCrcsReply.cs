/*
 * Reply carrying a granularity value and a list of CRC integers for its command, with the list
 * starting empty.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class TextCrcsReply : IPanelReply
    {
        public TextCrcsReply(ICommand command)
        {
            Command = command;
            CRCs = new List<int>();
        }

        public int Granularity { get; set; }

        public List<int> CRCs { get; set; }

        /// <summary>
        /// With granularity 4 and CRCs 10 and 20 the text reads "Granularity: 4, CRCs: 10, 20".
        /// </summary>
        public override string ToString() => $"Granularity: {Granularity}, CRCs: {string.Join(", ", CRCs)}";

        public ICommand Command { get; private set; }
    }
}
