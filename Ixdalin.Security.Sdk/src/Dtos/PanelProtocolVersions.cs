/*
 * Holds a product id with the reported versions of three protocols named Rps, Automation and
 * Execute; the class sets none of them itself.
 */
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class PanelProtocolVersions
    {
        public ProductIds ProductId { get; set; }
        public IxdalinVersion Rps { get; set; }
        public IxdalinVersion Automation { get; set; }
        public IxdalinVersion Execute { get; set; }
    }
}
