/*
 * Panel message recording that a point moved between areas. The previous and new area numbers are
 * both plain ints, so callers must keep the constructor order: point, previous area, then new
 * area.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class PointAreaChangedEvent : PanelMessageBase
    {
        public int PointNumber { get; set; }
        public int PreviousAreaNumber { get; set; }
        public int NewAreaNumber { get; set; }

        public PointAreaChangedEvent(int sessionId, int pointNumber, int previousAreaNumber, int newAreaNumber) : base (sessionId)
        {
            PointNumber = pointNumber;
            PreviousAreaNumber = previousAreaNumber;
            NewAreaNumber = newAreaNumber;
        }
    }
}
