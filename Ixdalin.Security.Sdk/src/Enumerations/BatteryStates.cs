/*
 * Battery condition codes 0 to 3; Ok is 0 and is therefore also the default value.
 */
namespace Ixdalin.Security.Sdk.Enumerations
{
    // Battery state enumeration
    public enum BatteryStates
    {
        Ok = 0x00,
        Low = 0x01,
        Missing = 0x02,
        Unknown = 0x03
    }
}
