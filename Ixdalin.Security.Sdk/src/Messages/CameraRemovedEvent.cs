/*
 * Event naming a removed camera by number, held in a property called Number rather than
 * CameraNumber.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class CameraRemovedEvent : PanelMessageBase
    {
        public CameraRemovedEvent(int sessionId, int number) : base(sessionId)
        {
            Number = number;
        }

        public int Number { get; set; }
    }
}
