/*
 * Panel command asking for a diagnostic report of the given DiagnosticReports kind within a
 * session.
 */
namespace Ixdalin.Security.Sdk.Messages
{
    public class SendReportCommand : PanelMessageBase
    {
        public SendReportCommand(int sessionId, DiagnosticReports diagnosticReport) : base(sessionId)
        {
            DiagnosticReport = diagnosticReport;
        }

        public DiagnosticReports DiagnosticReport { get; set; }
    }
}
