/*
 * Describes a request for one diagnostic report, with value equality on the report field.
 */
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    public class SendReportOperation
    {
        /// <summary>
        /// Number of diagnostic report to send.
        /// </summary>
        public DiagnosticReports DiagnosticReport { get; set; }

        public override string ToString()
        {
            return $"DiagnosticReport: {DiagnosticReport}";
        }

        protected bool Equals(SendReportOperation other)
        {
            return DiagnosticReport == other.DiagnosticReport;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((SendReportOperation)obj);
        }

        public override int GetHashCode()
        {
            // Uses the report's integer value as the hash, so equal operations hash equally.
            return (int)DiagnosticReport;
        }

        public static bool operator ==(SendReportOperation left, SendReportOperation right)
        {
            // Calls the static object.Equals, which returns true for two nulls, false when only
            // one is null, and otherwise the override above; so == never throws on null operands.
            return Equals(left, right);
        }

        public static bool operator !=(SendReportOperation left, SendReportOperation right)
        {
            return !Equals(left, right);
        }
    }
}
