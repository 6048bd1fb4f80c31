/*
 * Carries three values for each update: which connection phase is active, an integer progress
 * figure and an action result, all fixed by the constructor's arguments.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    /// <summary>
    ///     Indicates the progress of the connection to the panel.
    /// </summary>
    public class ConnectionProgressEvent : PanelMessageBase
    {
        public ConnectionPhases ConnectionPhase { get; set; }
        /// <summary>
        /// No range is enforced here; the value is stored exactly as given.
        /// </summary>
        public int Progress { get; set; }
        public ActionResults ActionResult { get; set; }

        public ConnectionProgressEvent(int sessionId, ConnectionPhases connectionPhase, int progress,
            ActionResults actionResult) : base(sessionId)
        {
            ConnectionPhase = connectionPhase;
            Progress = progress;
            ActionResult = actionResult;
        }
    }
}
