/*
 * Plain property containers that describe where a certificate was made: an install location, two
 * identity records of the same shape, and machine, login and time strings.
 */
namespace Ixdalin.RSC.Certificates
{
    public class CertMakerInfo
    {
        public string InstallUri { get; set; }
        public SourceIdentity ApplicationIdentity { get; set; }
        public SourceIdentity DeploymentIdentity { get; set; }
        public string MachineCreatedOn { get; set; }
        public string WindowsLogin { get; set; }
        public string CreatedAt { get; set; }
        
    }

    /// <summary>
    /// A single four-string identity record, used for both ApplicationIdentity and
    /// DeploymentIdentity.
    /// </summary>
    public class SourceIdentity
    {
        public string Version { get; set; }
        public string ApplicationName { get; set; }
        public string PublicKeyToken { get; set; }
        public string ProcessorArchitecture { get; set; }
    }
}
