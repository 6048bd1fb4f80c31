/*
 * Alarm categories with fixed numeric codes, listed from 0x12 down to 0x01, plus Unknown as 0;
 * each entry shows its decimal value. Unknown is also what an unassigned field of this type holds,
 * because default is 0.
 */
namespace Ixdalin.Security.Sdk.Enumerations
{
    public enum AlarmTypes
    {
        Unknown = 0x00, // 0
        TechnicalGasFault = 0x12, // 18
        TechnicalGasTamper = 0x11, // 17
        TechnicalGasAlarm = 0x10, // 16
        TechnicalFireFault = 0x0F, // 15
        TechnicalFireTamper = 0x0E, // 14
        TechnicalFireAlarm = 0x0D, // 13
        BurglaryFault = 0x0C, // 12
        BurglaryTamper = 0x0B, // 11
        FireAlarm = 0x0A, // 10
        GasAlarm = 0x09, // 9
        PersonalEmergency = 0x08, // 8
        BurglaryAlarm = 0x07, // 7
        FireSupervisory = 0x06, // 6
        FireTrouble = 0x05, // 5
        GasSupervisory = 0x04, // 4
        GasTrouble = 0x03, // 3
        BurglarySupervisory = 0x02, // 2
        BurglaryTrouble = 0x01 // 1
    }
}
