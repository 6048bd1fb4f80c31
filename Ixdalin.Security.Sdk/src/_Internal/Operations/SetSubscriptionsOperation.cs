/*
 * Carries the panel events to subscribe to and gives the request value equality, so two operations
 * holding equal events in the same order compare equal and hash from the list's contents. ToString
 * joins each event's PanelEvent with commas for log and error text.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Extensions;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    public class SetSubscriptionsOperation {
        public SetSubscriptionsOperation(List<RequestedEvent> requestedEvents) {
			RequestedEvents = requestedEvents;
		}
		
		public List<RequestedEvent> RequestedEvents { get; }

		public override string ToString()
		{
		    return $"RequestedEvents: {string.Join(",", RequestedEvents.Select(x => x.PanelEvent))}";
		}

        /// <summary>
        /// SequenceEqual compares item by item in order, so lists [A,B] and [B,A] are not equal.
        /// </summary>
        protected bool Equals(SetSubscriptionsOperation other) => RequestedEvents.SequenceEqual(other.RequestedEvents);

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is needed, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
                return false;
            return Equals((SetSubscriptionsOperation) obj);
        }

        public override int GetHashCode() => RequestedEvents.ContentHash();

		/// <summary>
		/// The static object Equals checks for nulls before calling the override, so two nulls
		/// compare equal.
		/// </summary>
		public static bool operator ==(SetSubscriptionsOperation left, SetSubscriptionsOperation right) {
            return Equals(left, right);
        }

        public static bool operator !=(SetSubscriptionsOperation left, SetSubscriptionsOperation right) {
            return !Equals(left, right);
        }

    }
}
