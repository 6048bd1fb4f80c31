/*
 * Internal area action codes; the values are sparse (0x02, 0x06 to 0x0B, 0x0F, 0x10, 0x18 to
 * 0x1A), so casting any other number yields an unnamed value.
 */
namespace Ixdalin.Security.Sdk.Enumerations
{
    internal enum AreaActions
    {
        ForceArm = 0x02,
        Disarm = 0x06,
        PartialPerimeterArm = 0x07,
        MasterInstantArm = 0x08,
        MasterDelayArm = 0x09,
        PerimeterInstantArm = 0x0A,
        PerimeterDelayArm = 0x0B,
        GetAlarmMemory = 0x0F,
        AreaStatus = 0x10,
        WalkTestBurg = 0x18,
        BellTest = 0x19,
        SendReports = 0x1A
    }
}
