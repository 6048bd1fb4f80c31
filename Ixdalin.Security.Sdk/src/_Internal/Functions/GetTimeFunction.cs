using Ixdalin.Security.Sdk._Internal.Interfaces;
using System;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <inheritdoc />
    internal class GetTimeFunction : IFunction<DateTime>
    {
        /// <inheritdoc />
        public string TransactionId { get; set; }
    }
}
