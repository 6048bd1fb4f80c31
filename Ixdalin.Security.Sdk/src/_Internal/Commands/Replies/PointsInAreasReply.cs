/*
 * Reply carrying a list of AreaForPoint entries for the command it answers; the list starts empty,
 * so entries can be appended without a null check.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class PointsInAreasReply : IPanelReply
    {
        public PointsInAreasReply(ICommand command)
        {
            Command = command;
            PointAreaList = new List<AreaForPoint>();
        }

        public List<AreaForPoint> PointAreaList { get; set; }

        public ICommand Command { get; private set; }
    }
}
