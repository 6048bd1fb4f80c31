/*
 * Holds the connection details a camera live data command returns for one camera: the host or
 * panel address, the port, the scheme choice and the credentials.
 */
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    /// <summary>
    /// The results of a camera live data command
    /// </summary>
    internal class CameraLiveDataReply : IPanelReply
    {
        public CameraLiveDataReply ( ICommand command )
        {
            Command = command;
        }
        public int CameraNumber { get; set; }
        public bool UseHttps { get; set; }
        public bool UsePanelIpAddress { get; set; }
        public string CameraHostAddress { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public string PanelAddress { get; set; }

        public override string ToString()
        {
            // Prints a non-empty Password as "****" and a null or empty one as it stands. The log
            // therefore shows whether a password is set without showing its value. Every other
            // field prints raw.
            return string.Format ( "Number: {0}, UseHttps: {1}, UsePanelIpAddress: {2}, CameraHostAddress: {3}, Port: {4}, UserName: {5}, Password: {6}, PanelAddress: {7}", CameraNumber, UseHttps, UsePanelIpAddress, CameraHostAddress, Port, UserName, string.IsNullOrEmpty ( Password ) ? Password : "****", PanelAddress );
        }

        public ICommand Command { get; private set; }
    }
}
