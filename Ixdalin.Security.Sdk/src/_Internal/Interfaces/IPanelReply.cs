/*
 * Links a reply to the command it answers through a read-only Command property.
 */
using Ixdalin.Security.Sdk._Internal.Commands;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IPanelReply {
        ICommand Command { get; }
    }
}
