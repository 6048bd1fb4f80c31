/*
 * Holds one CancellationTokenSource for the factory's whole lifetime and hands out both its token
 * and the source itself, so every caller observes or cancels the same shared signal. Disposing the
 * factory disposes that source.
 */
using System;
using System.Threading;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Factories
{
    internal sealed class CancellationTokenFactory : ICancellationTokenFactory, IDisposable
    {
        private readonly CancellationTokenSource _cancellationTokenSource;

        public CancellationTokenFactory()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationToken GetCancellationToken()
        {
            return _cancellationTokenSource.Token;
        }

        public CancellationTokenSource GetCancellationTokenSource()
        {
            return _cancellationTokenSource;
        }

        public void Dispose()
        {
            _cancellationTokenSource.Dispose();
        }
    }
}
