/*
 * Holds string metadata about a build, with a ToString that prints a one-line summary.
 */
namespace Ixdalin.RSC.Certificates
{
    public class BuilderInfo
    {
        public string MachineCreatedOn { get; set; }
        public string WindowsLogin { get; set; }
        public string CreatedAt { get; set; }
        public string HostingSystem { get; set; }
        public string BuilderVersion { get; set; }

        /// <summary>
        /// Only BuilderVersion, CreatedAt and HostingSystem appear in the text; MachineCreatedOn
        /// and WindowsLogin are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("BuilderVersion: {0}, CreatedAt: {1}, HostingSystem: {2}", BuilderVersion, CreatedAt,
                HostingSystem);
        }
    }
}
