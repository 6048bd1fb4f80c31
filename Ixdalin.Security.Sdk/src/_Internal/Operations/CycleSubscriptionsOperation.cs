namespace Ixdalin.Security.Sdk._Internal.Operations
{
    /// <summary>
    /// Operation definition for CycleSubscriptions
    /// </summary>
    public class CycleSubscriptionsOperation
    {
        /// <summary>
        /// The session whose subscriptions are cycled, named in the log and in the removal events
        /// </summary>
        public int SessionId { get; set; }
    }
}
