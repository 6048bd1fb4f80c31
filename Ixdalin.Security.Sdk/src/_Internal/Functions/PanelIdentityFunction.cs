/*
 * A request with no fields, whose IFunction type ties it to PanelIdentityByteReply.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class PanelIdentityFunction : IFunction<PanelIdentityByteReply>
    {
    }
}
