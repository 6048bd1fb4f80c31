/*
 * Holds the limit on outstanding panel requests for a transport.
 */
namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    public class TransportThresholds
    {
        public int OutstandingPanelRequestsThreshold { get; set; }
    }
}
