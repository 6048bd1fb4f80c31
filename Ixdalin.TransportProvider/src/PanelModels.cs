/*
 * Request and response shapes for the panel REST service. CbsTransportProvider sends
 * PanelConnectionGet as a JSON body and reads RelayAddress and PanelIp from the two response
 * types. Each Route attribute gives the ServiceStack path and verb of its request type.
 */
using System.Collections.Generic;
using ServiceStack;

namespace Ixdalin.TransportProvider
{
    #region POST
    public class PanelConnectionResponse
    {
        public string RelayAddress { get; set; }
    }

    [Route("/v1/panels/{PanelId}/connections", "POST")]
    public class PanelConnectionGet : IReturn<PanelConnectionResponse>
    {
        public string relayProtocol { get; set; }
    }
    #endregion

    #region GET
    public class PanelResponse
    {
        public string PanelId { get; set; }
        public string FriendlyName { get; set; }
        public string AccountNumber { get; set; }
        public string Destination { get; set; }
        public bool HasValidLicense { get; set; }
        public bool Connected { get; set; }
        public string ExpirationDate { get; set; }
        public string PanelIp { get; set; }
    }

    [Route("/v1/panels/{PanelId}", "GET")]
    public class PanelGet : IReturn<PanelResponse>
    {
        public string PanelId { get; set; }
    }

    /// <summary>
    /// Carries no parameters; its response type is a list of PanelResponse.
    /// </summary>
    [Route("/v1/panels", "GET")]
    public class PanelLookup : IReturn<List<PanelResponse>>
    {
    }
    #endregion

}
