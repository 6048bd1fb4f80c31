/*
 * Holds the replies that list configured items. ConfiguredItemsReply keeps both a bit array and a
 * list of numbers, and ConfiguredUsersReply keeps the user numbers. Neither constructor creates
 * these collections, so each stays null until a parser assigns it.
 */
using System.Collections;
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class ConfiguredItemsReply : IPanelReply
    {
        public ConfiguredItemsReply ( ICommand command )
        {
            Command = command;
        }

        public ICommand Command { get; set; }
        public BitArray ConfiguredItemsBitArray { get; set; }
        public List<int> ConfiguredItems { get; set; }
    }

    /// <summary>
    /// Only code in this assembly can build this reply, and its ToString shows only the command's
    /// own ToString text.
    /// </summary>
    internal class ConfiguredUsersReply : IPanelReply
    {
        internal ConfiguredUsersReply(ICommand command)
        {
            Command = command;
        }

        public List<int> NewConfiguredPanelUsers { get; set; }

        public ICommand Command { get; set; }

        public override string ToString ()
        {
            return string.Format ( $"Command: {Command}" );
        }
    }
}
