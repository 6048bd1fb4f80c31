/*
 * Exposes a read-only integer session id for code that only needs that value.
 */
namespace Ixdalin.Security.Sdk.Interfaces {
    internal interface ISessionIdProvider {
        int SessionId { get; }
    }
}
