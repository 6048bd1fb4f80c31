/*
 * Holds one session's info and its requested-event list for lookup, along with a settable panel
 * characteristics service. Disposing it only logs the session id and releases nothing.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.FeatureBits;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk
{
    internal class SessionInfoProvider : ISessionInfoProvider, IDisposable
    {

        private static readonly ILog Log = LogManager.GetLogger(typeof(SessionInfoProvider));

        internal SessionInfoProvider(SessionInfo sessionInfo, List<RequestedEvent> requestedEvents)
        {
            SessionInfo = sessionInfo;
            RequestedEvents = requestedEvents;
        }

        public SessionInfo SessionInfo { get; }
        public List<RequestedEvent> RequestedEvents { get; }

        public IPanelCharacteristicsService PanelCharacteristicsService
        {
            get;
            set;
        }

        public void Dispose()
        {
            // This reads SessionInfo.Id, so it relies on the constructor having received a
            // non-null SessionInfo.
            Log.Info($"Disposing SessionInfoProvider {SessionInfo.Id}");
        }
    }
}
