/*
 * Event reporting that a camera's address changed, pairing the camera number with its new address
 * as a Uri stored as passed.
 */
using System;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class CameraAddressChangedEvent : PanelMessageBase
    {
        public int CameraNumber { get; set; }
        public Uri CameraAddress { get; set; }

        public CameraAddressChangedEvent(int sessionId, int cameraNumber, Uri cameraAddress)
            : base(sessionId)
        {
            CameraNumber = cameraNumber;
            CameraAddress = cameraAddress;
        }
    }
}
