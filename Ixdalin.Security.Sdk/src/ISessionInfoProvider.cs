/*
 * Internal source of the current session info, the requested event list and a settable panel
 * characteristics service; it is disposable, so its owner should dispose it.
 */
using System;
using System.Collections.Generic;
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk
{
    internal interface ISessionInfoProvider : IDisposable
    {
        SessionInfo SessionInfo { get; }
        List<RequestedEvent> RequestedEvents { get; }
        IPanelCharacteristicsService PanelCharacteristicsService { get; set; }
    }
}
