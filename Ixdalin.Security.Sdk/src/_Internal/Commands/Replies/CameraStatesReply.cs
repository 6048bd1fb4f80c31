/*
 * Pairs a command with the numbers of the cameras reported as configured, and starts that list
 * empty.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class CameraStatesReply : IPanelReply
    {
        public CameraStatesReply ( ICommand command )
        {
            Command = command;
            ConfiguredCameras = new List<int>();
        }

        public ICommand Command { get; private set; }
        public List<int> ConfiguredCameras { get; set; }
    }
}
