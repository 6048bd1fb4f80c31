namespace Ixdalin.Core.Enumerations
{
    /// <summary>
    /// Who connects to the panel; the value is byte 3 of the login frame.
    /// </summary>
    public enum Mode2ConnectionUsers
    {
        RemoteAutomationConnection = 0x01,
        RemoteApplicationConnection = 0x02,
        RemoteReceiverProgramationConnection = 0x03
    }
}
