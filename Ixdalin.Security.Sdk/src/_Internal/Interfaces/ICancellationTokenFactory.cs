/*
 * Supplies either a cancellation token or a whole token source, so callers need not create them
 * directly.
 */
using System.Threading;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    public interface ICancellationTokenFactory {
        CancellationToken GetCancellationToken();
        CancellationTokenSource GetCancellationTokenSource();
    }
}
