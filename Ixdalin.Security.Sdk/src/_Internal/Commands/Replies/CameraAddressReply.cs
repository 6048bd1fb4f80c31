/*
 * Pairs a command with one camera's number and the Uri reported for it, and leaves the Uri null
 * until a parser sets it.
 */
using System;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class CameraAddressReply : IPanelReply
    {
        public CameraAddressReply ( ICommand command )
        {
            Command = command;
        }

        public int CameraNumber { get; set; }

        public Uri CameraUri { get; set; }

        public ICommand Command { get; private set; }
    }
}
