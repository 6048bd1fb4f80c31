/*
 * Lets a public event command carry a settable 64-bit tracking id.
 */
namespace Ixdalin.Security.Sdk.Messages {
    public interface ITrackableEventCommand {
        long TrackingId { get; set; }
    }
}
