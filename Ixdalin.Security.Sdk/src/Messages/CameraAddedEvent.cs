/*
 * Event carrying the number of a camera newly added to the panel, tied to the reporting session.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class CameraAddedEvent : PanelMessageBase
    {
        public CameraAddedEvent(int sessionId, int cameraNumber) : base(sessionId)
        {
            CameraNumber = cameraNumber;
        }

        public int CameraNumber { get; set; }
    }
}
