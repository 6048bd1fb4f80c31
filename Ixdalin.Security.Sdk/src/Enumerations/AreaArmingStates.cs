/*
 * Area arming states numbered 0 to 9, with NotSet as 255 outside that range;
 * default(AreaArmingStates) is AreaDisabled, not NotSet.
 */
namespace Ixdalin.Security.Sdk.Enumerations
{
    public enum AreaArmingStates
    {
        NotSet = 255,
        AreaDisabled = 0,
        AreaOn = 1,
        PartOnInstant = 2,
        PartOnDelay = 3,
        Disarmed = 4,
        AllOnEntryDelay = 5,
        PartOnEntryDelay = 6,
        AllOnExitDelay = 7,
        PartOnExitDelay = 8,
        AllOnInstantArmed = 9
    }
}
