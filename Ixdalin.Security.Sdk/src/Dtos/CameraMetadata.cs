/*
 * Carries a camera's number, text and URI, with no validation of any value.
 */
using System;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class CameraMetadata
    {
        public int Number { get; set; }
        public string Text { get; set; }
        public Uri CameraUri { get; set; }
    }
}
