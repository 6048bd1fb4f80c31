using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    /// <summary>
    ///     Event that is raised when feature information is received from the panel.
    /// </summary>
    public class FeaturesEvent : PanelMessageBase
    {
        /// <summary>
        ///     The new Features.
        /// </summary>
        public Features Features { get; }

        /// <summary>
        /// Raised when feature information arrives; the value is read-only after construction.
        /// </summary>
        public FeaturesEvent(int sessionId, Features features) : base(sessionId)
        {
            Features = features;
        }

        public override string ToString() => $"Session: {SessionId}; Features: {Features}";
    }
}
