/*
 * Gives an operation a settable tracking id of the same long type used by trackable commands.
 */
namespace Ixdalin.Security.Sdk._Internal.Operations {
    internal interface ITrackableOperation {
        long TrackingId { get; set; }
    }
}
