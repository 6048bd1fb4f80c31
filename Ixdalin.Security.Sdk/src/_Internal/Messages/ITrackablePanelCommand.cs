/*
 * Gives an internal panel message a settable 64-bit tracking id.
 */
namespace Ixdalin.Security.Sdk._Internal.Messages {
    public interface ITrackablePanelCommand {
        long TrackingId { get; set; }
    }
}
