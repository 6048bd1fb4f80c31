/*
 * Builds the feature set a connected panel reports, validates per-area authority levels, derives
 * the metadata retrieval factor for event requests and tears a session down. The counts in the
 * feature set come from the product's panel type, and the capability flags come from the
 * automation protocol version. Teardown is two calls made in order by the session's owner.
 * TerminateSession tells the panel and waits at most half a second. ShutdownServices then closes
 * the transport, cancels the shared token and disposes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Core;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Operations;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk.PanelSession");
        private static readonly object Locker = new object();
        private static int _nextInstanceNumber = 1;

        internal Features BuildPanelFeatures(IxdalinVersion automationProtocolVersion, Ixdalin.Core.Enumerations.ProductIds productId)
        {
            // Area, door, output, point, camera and control center counts come from the product id
            // alone.
            PanelTypeFeaturesFactory factory = new PanelTypeFeaturesFactory();
            PanelTypeFeatures panelTypeFeatures = factory.GetFeatures(productId);
            // Example: protocol 5.9.0 gets alarms, area, output and point text CRCs, batch
            // commands and user-based login. It does not get user text CRCs or user management,
            // which need 5.82.0. Below 4.1.0 only stay arming and PIEs are on. Door text CRCs are
            // always off.
            return new Features
            {
                NumberOfAreas = panelTypeFeatures.NumberOfAreas,
                NumberOfCameras = panelTypeFeatures.NumberOfCameras,
                NumberOfControlCenters = panelTypeFeatures.NumberOfControlCenters,
                NumberOfDoors = panelTypeFeatures.NumberOfDoors,
                NumberOfOffboardOutputs = panelTypeFeatures.NumberOfOffboardOutputs,
                NumberOfOnboardOutputs = panelTypeFeatures.NumberOfOnboardOutputs,
                NumberOfPoints = panelTypeFeatures.NumberOfPoints,
                OnboardOutputStartNumber = panelTypeFeatures.OnboardOutputStartNumber,
                ReportsAlarms = automationProtocolVersion >= new IxdalinVersion(4, 1, 0),
                SupportsAreaTextCrcs = automationProtocolVersion >= new IxdalinVersion(4, 1, 0),
                SupportsDoorTextCrcs = false,
                SupportsOutputTextCrcs = automationProtocolVersion >= new IxdalinVersion(4, 1, 0),
                SupportsPointTextCrcs = automationProtocolVersion >= new IxdalinVersion(4, 1, 0),
                SupportsUserTextCrcs = automationProtocolVersion >= new IxdalinVersion(5, 82, 0),
                SupportsBatchCommands = automationProtocolVersion >= new IxdalinVersion(5, 9, 0),
                SupportsUserBasedLogin = automationProtocolVersion >= new IxdalinVersion(5, 9, 0),
                SupportsStayArming = true,
                SupportsPies = true,
                SupportsUserManagement = automationProtocolVersion >= new IxdalinVersion(5, 82, 0),
                AutomationProtocolVersion = automationProtocolVersion
            };
        }

        private int CalculateMetadataRetrievalFactor(RequestedEvent request)
        {
            // Example: MetadataRetrievalSeconds 90 with IntervalInSeconds 30 gives 3, and 45 with
            // 30 gives 1 by integer division. Any metadata period not longer than the interval
            // gives 1.
            int metadataRetrievalFactor = 1;
            if (request.MetadataRetrievalSeconds > request.IntervalInSeconds)
            {
                metadataRetrievalFactor = request.MetadataRetrievalSeconds / request.IntervalInSeconds;
            }

            return metadataRetrievalFactor;
        }

        private ValidationResult ValidateAreaAuthorities(List<AreaAuthorityLevel> areaAuthorities)
        {
            // The count is checked first, so a list that is too short or too long fails before any
            // area is looked at.
            if (areaAuthorities.Count != _features.NumberOfAreas)
            {                
                return new ValidationResult()
                {   ActionResult = ActionResults.RequestedAuthorityCountOutOfRange,
                    Message = $"There should be {_features.NumberOfAreas} area authority levels. Found {areaAuthorities.Count}"
                     };
            }
            // Areas are numbered from 1. With the count already equal, a duplicated area number
            // leaves some other area missing, which is reported here as an invalid number;
            // FirstOrDefault uses the first of the duplicates.
            for (int areaNumber = 1; areaNumber <= _features.NumberOfAreas; areaNumber++)
            {
                AreaAuthorityLevel level = areaAuthorities.FirstOrDefault(x => x.AreaNumber == areaNumber);
                if (level == null)
                {
                    return new ValidationResult()
                    {
                        ActionResult = ActionResults.RequestedAuthorityLevelNumberInvalid,
                        Message = $"Missing authority level for {areaNumber}"
                    };
                }
                // Levels run from 0 through 15, and the first failing area ends the check.
                if (level.AuthorityLevel < 0 || level.AuthorityLevel > 15)
                {
                    return new ValidationResult()
                    {
                        ActionResult = ActionResults.RequestedAuthorityLevelOutOfRange,
                        Message = $"Authority level must be between 0 and 15. Area {areaNumber} has value {level.AuthorityLevel}"
                    };
                }
            }
            return new ValidationResult()
            {
                ActionResult = ActionResults.Success
            };
        }

        #region session

        /// <summary>
        /// The finalizer only logs and releases nothing.
        /// </summary>
        ~PanelSession()
        {
            Log.Info($"<{_sessionId}> - Destructing PanelSession for Instance {InstanceId}");
        }

        public void ShutdownServices()
        {
            Log.Info($"<{_sessionId}> - Closing transport");
            _transport?.Disconnect();
            Log.Info($"<{_sessionId}> - Sending cancel");
            try
            {
                // Cancel on an already disposed token source throws ObjectDisposedException; that
                // is ignored so shutdown goes on to dispose the subscriptions.
                _cancellationTokenFactory.GetCancellationTokenSource().Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            // Counted only for the log line below.
            int disposedCount = 0;
            foreach (IDisposable subscription in _subscriptions)
            {
                subscription.Dispose();
                disposedCount++;
            }
            Log.Info($"<{_sessionId}> - Disposed {disposedCount} subscriptions");
        }

        public void TerminateSession()
        {
            try
            {
                Log.Info($"<{_sessionId}> - Sending terminate command");
                // HandleAsync is started but not awaited here. The wait below returns when it
                // finishes or after 0.5 s, whichever comes first, and a terminate still running
                // after that is left to finish on its own.
                Task terminateTask = _operationHandlerFactory.CreateNewTerminateSessionOperationHandler().HandleAsync(new TerminateSessionOperation());
                Task timeoutTask = Task.Delay(TimeSpan.FromSeconds(0.5));
                // Task.WhenAny does not throw for a faulted task, so the catch sees only failures
                // raised before the task is returned; either way nothing is rethrown to the
                // caller.
                Task.WhenAny(terminateTask, timeoutTask).Wait();
                Log.Info($"<{_sessionId}> - Terminate complete");
            }
            catch (Exception ex)
            {
                Log.Error($"<{_sessionId}> - Sending terminate command", ex);
            }
        }

        #endregion
    }
}
