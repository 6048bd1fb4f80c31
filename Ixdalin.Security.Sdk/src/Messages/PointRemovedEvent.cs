/*
 * Panel message carrying only the number of a removed point plus its session id.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PointRemovedEvent : PanelMessageBase
    {
        public PointRemovedEvent(int sessionId, int pointNumber) : base(sessionId)
        {
            PointNumber = pointNumber;
        }

        public int PointNumber { get; set; }
    }
}
