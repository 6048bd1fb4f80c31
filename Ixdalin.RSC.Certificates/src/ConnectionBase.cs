using Ixdalin.Core.Enumerations;

namespace Ixdalin.RSC.Certificates
{
    /// <summary>
    /// What every connection section of a certificate carries: the panel user it logs in as.
    /// </summary>
    public class ConnectionBase
    {
        public Mode2ConnectionUsers? Mode2ConnectionUser { get; set; }
    }
}
