/*
 * Panel message with just a session id, passed to the base; the type is the signal.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.SDK.Messages
{
	public class RefreshCameraMetadataCommand : PanelMessageBase
	{
		public RefreshCameraMetadataCommand(int sessionId) : base(sessionId)
		{
		}
	}
}
