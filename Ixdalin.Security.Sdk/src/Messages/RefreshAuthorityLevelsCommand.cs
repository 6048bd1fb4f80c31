/*
 * Panel message holding only a session id; its type alone marks the request.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.SDK.Messages
{
	public class RefreshAuthorityLevelsCommand : PanelMessageBase
	{
		public RefreshAuthorityLevelsCommand(int sessionId) : base(sessionId)
		{
		}
	}
}
