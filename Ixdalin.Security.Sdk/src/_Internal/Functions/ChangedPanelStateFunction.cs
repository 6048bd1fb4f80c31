using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    ///      Checks to see if the current panel state has changed and if so gets the new panel state 
    /// </summary>
    internal class ChangedPanelStateFunction : IFunction<PanelStateChangeReply>
    {
        /// <summary>
        ///     Sets the initial value of the CurrentPanelState
        /// </summary>
        public PanelState CurrentPanelState { get; set; }

        /// <summary>
        /// Copied onto the panel status command, so log lines from the handler can be matched to
        /// this request.
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        ///     To String for this function showing the TransactionId
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the transaction id is shown; the panel state is left out.
            return $"TransactionId: {TransactionId}";
        }
    }
}
