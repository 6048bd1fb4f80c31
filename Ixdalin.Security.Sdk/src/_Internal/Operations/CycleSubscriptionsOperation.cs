namespace Ixdalin.Security.Sdk._Internal.Operations
{
    /// <summary>
    /// Operation definition for CycleSubscriptions
    /// </summary>
    public class CycleSubscriptionsOperation
    {
        /// <summary>
        /// SessionId for the SubscribionTask to cancel
        /// </summary>
        public int SessionId { get; set; }
    }
}
