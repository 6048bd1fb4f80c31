/*
 * Holds one authority level: a number, a name and a long flat set of boolean permission flags.
 * Equality is by value over every property. Equals(object) rejects null, accepts the same
 * reference, requires the exact same runtime type and then hands off to the protected
 * member-by-member comparison. GetHashCode folds the same properties in the same order, and == and
 * != route through object.Equals so nulls on either side are handled. A property added to the
 * class has to be added to both Equals and GetHashCode, or equal-looking levels will compare or
 * hash inconsistently.
 */
using System;

namespace Ixdalin.Security.Sdk.Dtos
{
    /// <summary>
    /// Every settable property feeds GetHashCode, so changing any flag on an instance already
    /// stored in a HashSet or used as a dictionary key changes its hash, and the collection can no
    /// longer find it.
    /// </summary>
    public class AuthorityLevel
    {
        /// <summary>
        /// Leaves LevelNumber at 0, Name null and every flag false, so two freshly constructed
        /// instances compare equal and hash the same.
        /// </summary>
        public AuthorityLevel()
        {
        }

        /// <summary>
        /// Seeds the hash code directly and is compared first in Equals; no range is enforced here,
        /// so negative or zero values are accepted.
        /// </summary>
        public int LevelNumber { get; set; }
        /// <summary>
        /// May be null: Equals uses string.Equals, which is ordinal and case-sensitive and treats
        /// two nulls as equal, and GetHashCode substitutes 0 for null.
        /// </summary>
        public String Name { get; set; }
        public bool PasscodeArmAllAreas { get; set; }
        public bool ForceArm { get; set; }
        public bool PasscodeDisarmAllAreas { get; set; }
        public bool GoToArea { get; set; }
        public bool DisarmArea { get; set; }
        public bool KeyfobDisarmPerimeterPartial { get; set; }
        public bool AllOnInstant { get; set; }
        public bool AllOnDelay { get; set; }
        public bool PartOnInstant { get; set; }
        public bool PartOnDelay { get; set; }
        public bool WatchMode { get; set; }
        public bool FirmwareUpdate { get; set; }
        public bool ViewPointStatus { get; set; }
        public bool ViewEventMemory { get; set; }
        public bool ViewAreaStatus { get; set; }
        public bool KeyfobArm { get; set; }
        public bool BypassAPoint { get; set; }
        public bool UnbypassAPoint { get; set; }
        public bool SilenceBell { get; set; }
        public bool ResetSensors { get; set; }
        public bool ChangeOutputs { get; set; }
        public bool SilenceFunctions { get; set; }
        public bool IntrusionWalkTest { get; set; }
        public bool BellTest { get; set; }
        public bool SendReport { get; set; }
        public bool ChangeKeypadDisplay { get; set; }
        public bool ChangeDateandTime { get; set; }
        public bool ChangePasscodes { get; set; }
        public bool AddUser { get; set; }
        public bool DeleteUser { get; set; }
        public bool ChangeSkeds { get; set; }
        public bool ExtendClose { get; set; }
        public bool ManualFire { get; set; }
        public bool ManualPanic { get; set; }
        public bool RemoteProgram { get; set; }
        public bool DisplayRevisions { get; set; }
        public bool KeypadProgramming { get; set; }
        public bool ViewEventLog { get; set; }
        public bool FireWalkTest { get; set; }
        public bool InvisibleWalkTest { get; set; }
        public bool ServiceWalkTest { get; set; }
        public bool SendAreaOpeningClosings { get; set; }
        public bool SendPerimeterOpenClose { get; set; }
        public bool SendRestrictedOpen { get; set; }
        public bool SendRestrictedClose { get; set; }
        public bool SendDuress { get; set; }
        /// <summary>
        /// CustomFunction1 through CustomFunction16 are sixteen independent flags rather than a
        /// collection, and each one is compared and hashed individually.
        /// </summary>
        public bool CustomFunction1 { get; set; }
        public bool CustomFunction2 { get; set; }
        public bool CustomFunction3 { get; set; }
        public bool CustomFunction4 { get; set; }
        public bool CustomFunction5 { get; set; }
        public bool CustomFunction6 { get; set; }
        public bool CustomFunction7 { get; set; }
        public bool CustomFunction8 { get; set; }
        public bool CustomFunction9 { get; set; }
        public bool CustomFunction10 { get; set; }
        public bool CustomFunction11 { get; set; }
        public bool CustomFunction12 { get; set; }
        public bool CustomFunction13 { get; set; }
        public bool CustomFunction14 { get; set; }
        public bool CustomFunction15 { get; set; }
        public bool CustomFunction16 { get; set; }
        public bool CycleDoor { get; set; }
        public bool UnlockDoor { get; set; }
        public bool SecureDoor { get; set; }
        public bool Unused { get; set; }
        public bool GrantAccessWhileAllOn { get; set; }
        public bool GrantAccessWhilePartOn { get; set; }
        public bool GrantAccessWhileDisarmed { get; set; }
        public bool DisarmAreaWithtoken { get; set; }
        public bool DisarmOnlyTheinterior { get; set; }
        public bool RunCustomFunctionArmed { get; set; }
        public bool RunCustomFunctionDisarmed { get; set; }
        public bool DoorControll { get; set; }
        public bool ServiceMenu { get; set; }
        public bool Stay1Arm { get; set; }
        public bool Stay2Arm { get; set; }
        public bool AwayArm { get; set; }
        public bool Isolate { get; set; }
        public bool Unisolate { get; set; }

        /// <summary>
        /// Callers must pass a non-null instance because other is dereferenced without a check; the
        /// only caller shown, Equals(object), has already rejected null. The chain of &amp;&amp;
        /// stops at the first property that differs, so a LevelNumber mismatch returns false
        /// without looking at any flag.
        /// </summary>
        protected bool Equals(AuthorityLevel other)
        {
            return LevelNumber == other.LevelNumber && string.Equals(Name, other.Name) && PasscodeArmAllAreas == other.PasscodeArmAllAreas && ForceArm == other.ForceArm && PasscodeDisarmAllAreas == other.PasscodeDisarmAllAreas && GoToArea == other.GoToArea && DisarmArea == other.DisarmArea && KeyfobDisarmPerimeterPartial == other.KeyfobDisarmPerimeterPartial && AllOnInstant == other.AllOnInstant && AllOnDelay == other.AllOnDelay && PartOnInstant == other.PartOnInstant && PartOnDelay == other.PartOnDelay && WatchMode == other.WatchMode && FirmwareUpdate == other.FirmwareUpdate && ViewPointStatus == other.ViewPointStatus && ViewEventMemory == other.ViewEventMemory && ViewAreaStatus == other.ViewAreaStatus && KeyfobArm == other.KeyfobArm && BypassAPoint == other.BypassAPoint && UnbypassAPoint == other.UnbypassAPoint && SilenceBell == other.SilenceBell && ResetSensors == other.ResetSensors && ChangeOutputs == other.ChangeOutputs && SilenceFunctions == other.SilenceFunctions && IntrusionWalkTest == other.IntrusionWalkTest && BellTest == other.BellTest && SendReport == other.SendReport && ChangeKeypadDisplay == other.ChangeKeypadDisplay && ChangeDateandTime == other.ChangeDateandTime && ChangePasscodes == other.ChangePasscodes && AddUser == other.AddUser && DeleteUser == other.DeleteUser && ChangeSkeds == other.ChangeSkeds && ExtendClose == other.ExtendClose && ManualFire == other.ManualFire && ManualPanic == other.ManualPanic && RemoteProgram == other.RemoteProgram && DisplayRevisions == other.DisplayRevisions && KeypadProgramming == other.KeypadProgramming && ViewEventLog == other.ViewEventLog && FireWalkTest == other.FireWalkTest && InvisibleWalkTest == other.InvisibleWalkTest && ServiceWalkTest == other.ServiceWalkTest && SendAreaOpeningClosings == other.SendAreaOpeningClosings && SendPerimeterOpenClose == other.SendPerimeterOpenClose && SendRestrictedOpen == other.SendRestrictedOpen && SendRestrictedClose == other.SendRestrictedClose && SendDuress == other.SendDuress && CustomFunction1 == other.CustomFunction1 && CustomFunction2 == other.CustomFunction2 && CustomFunction3 == other.CustomFunction3 && CustomFunction4 == other.CustomFunction4 && CustomFunction5 == other.CustomFunction5 && CustomFunction6 == other.CustomFunction6 && CustomFunction7 == other.CustomFunction7 && CustomFunction8 == other.CustomFunction8 && CustomFunction9 == other.CustomFunction9 && CustomFunction10 == other.CustomFunction10 && CustomFunction11 == other.CustomFunction11 && CustomFunction12 == other.CustomFunction12 && CustomFunction13 == other.CustomFunction13 && CustomFunction14 == other.CustomFunction14 && CustomFunction15 == other.CustomFunction15 && CustomFunction16 == other.CustomFunction16 && CycleDoor == other.CycleDoor && UnlockDoor == other.UnlockDoor && SecureDoor == other.SecureDoor && Unused == other.Unused && GrantAccessWhileAllOn == other.GrantAccessWhileAllOn && GrantAccessWhilePartOn == other.GrantAccessWhilePartOn && GrantAccessWhileDisarmed == other.GrantAccessWhileDisarmed && DisarmAreaWithtoken == other.DisarmAreaWithtoken && DisarmOnlyTheinterior == other.DisarmOnlyTheinterior && RunCustomFunctionArmed == other.RunCustomFunctionArmed && RunCustomFunctionDisarmed == other.RunCustomFunctionDisarmed && DoorControll == other.DoorControll && ServiceMenu == other.ServiceMenu && Stay1Arm == other.Stay1Arm && Stay2Arm == other.Stay2Arm && AwayArm == other.AwayArm && Isolate == other.Isolate && Unisolate == other.Unisolate;
        }

        /// <summary>
        /// Because of the exact type check below, an instance of a subclass never equals an
        /// AuthorityLevel instance even when every property matches, and the result is symmetric
        /// whichever side the call starts from.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            // Same-reference shortcut skips the long property-by-property comparison.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Uses GetType rather than an is check, so only objects of precisely the same runtime
            // type reach the property comparison.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((AuthorityLevel)obj);
        }

        /// <summary>
        /// Starts from LevelNumber and, for each following property in declaration order,
        /// multiplies the running value by 397 and XORs in that property's hash; bool hashes to 1
        /// for true and 0 for false. Example: LevelNumber 2, Name null gives 2 * 397 ^ 0 = 794;
        /// PasscodeArmAllAreas true then gives 794 * 397 = 315218, XOR 1 = 315219. The order
        /// matters, so moving a line changes every hash.
        /// </summary>
        public override int GetHashCode()
        {
            // After a few multiplications by 397 the value exceeds int range; unchecked makes it
            // wrap silently instead of throwing an OverflowException in a checked build.
            unchecked
            {
                var hashCode = LevelNumber;
                // A null Name contributes 0, matching Equals treating two null names as equal.
                // String hash codes are not guaranteed stable across processes, so the result
                // should not be persisted or compared between runs.
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ PasscodeArmAllAreas.GetHashCode();
                hashCode = (hashCode * 397) ^ ForceArm.GetHashCode();
                hashCode = (hashCode * 397) ^ PasscodeDisarmAllAreas.GetHashCode();
                hashCode = (hashCode * 397) ^ GoToArea.GetHashCode();
                hashCode = (hashCode * 397) ^ DisarmArea.GetHashCode();
                hashCode = (hashCode * 397) ^ KeyfobDisarmPerimeterPartial.GetHashCode();
                hashCode = (hashCode * 397) ^ AllOnInstant.GetHashCode();
                hashCode = (hashCode * 397) ^ AllOnDelay.GetHashCode();
                hashCode = (hashCode * 397) ^ PartOnInstant.GetHashCode();
                hashCode = (hashCode * 397) ^ PartOnDelay.GetHashCode();
                hashCode = (hashCode * 397) ^ WatchMode.GetHashCode();
                hashCode = (hashCode * 397) ^ FirmwareUpdate.GetHashCode();
                hashCode = (hashCode * 397) ^ ViewPointStatus.GetHashCode();
                hashCode = (hashCode * 397) ^ ViewEventMemory.GetHashCode();
                hashCode = (hashCode * 397) ^ ViewAreaStatus.GetHashCode();
                hashCode = (hashCode * 397) ^ KeyfobArm.GetHashCode();
                hashCode = (hashCode * 397) ^ BypassAPoint.GetHashCode();
                hashCode = (hashCode * 397) ^ UnbypassAPoint.GetHashCode();
                hashCode = (hashCode * 397) ^ SilenceBell.GetHashCode();
                hashCode = (hashCode * 397) ^ ResetSensors.GetHashCode();
                hashCode = (hashCode * 397) ^ ChangeOutputs.GetHashCode();
                hashCode = (hashCode * 397) ^ SilenceFunctions.GetHashCode();
                hashCode = (hashCode * 397) ^ IntrusionWalkTest.GetHashCode();
                hashCode = (hashCode * 397) ^ BellTest.GetHashCode();
                hashCode = (hashCode * 397) ^ SendReport.GetHashCode();
                hashCode = (hashCode * 397) ^ ChangeKeypadDisplay.GetHashCode();
                hashCode = (hashCode * 397) ^ ChangeDateandTime.GetHashCode();
                hashCode = (hashCode * 397) ^ ChangePasscodes.GetHashCode();
                hashCode = (hashCode * 397) ^ AddUser.GetHashCode();
                hashCode = (hashCode * 397) ^ DeleteUser.GetHashCode();
                hashCode = (hashCode * 397) ^ ChangeSkeds.GetHashCode();
                hashCode = (hashCode * 397) ^ ExtendClose.GetHashCode();
                hashCode = (hashCode * 397) ^ ManualFire.GetHashCode();
                hashCode = (hashCode * 397) ^ ManualPanic.GetHashCode();
                hashCode = (hashCode * 397) ^ RemoteProgram.GetHashCode();
                hashCode = (hashCode * 397) ^ DisplayRevisions.GetHashCode();
                hashCode = (hashCode * 397) ^ KeypadProgramming.GetHashCode();
                hashCode = (hashCode * 397) ^ ViewEventLog.GetHashCode();
                hashCode = (hashCode * 397) ^ FireWalkTest.GetHashCode();
                hashCode = (hashCode * 397) ^ InvisibleWalkTest.GetHashCode();
                hashCode = (hashCode * 397) ^ ServiceWalkTest.GetHashCode();
                hashCode = (hashCode * 397) ^ SendAreaOpeningClosings.GetHashCode();
                hashCode = (hashCode * 397) ^ SendPerimeterOpenClose.GetHashCode();
                hashCode = (hashCode * 397) ^ SendRestrictedOpen.GetHashCode();
                hashCode = (hashCode * 397) ^ SendRestrictedClose.GetHashCode();
                hashCode = (hashCode * 397) ^ SendDuress.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction1.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction2.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction3.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction4.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction5.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction6.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction7.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction8.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction9.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction10.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction11.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction12.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction13.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction14.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction15.GetHashCode();
                hashCode = (hashCode * 397) ^ CustomFunction16.GetHashCode();
                hashCode = (hashCode * 397) ^ CycleDoor.GetHashCode();
                hashCode = (hashCode * 397) ^ UnlockDoor.GetHashCode();
                hashCode = (hashCode * 397) ^ SecureDoor.GetHashCode();
                // Included in both equality and hashing like every other flag, so two levels
                // differing only here are unequal.
                hashCode = (hashCode * 397) ^ Unused.GetHashCode();
                hashCode = (hashCode * 397) ^ GrantAccessWhileAllOn.GetHashCode();
                hashCode = (hashCode * 397) ^ GrantAccessWhilePartOn.GetHashCode();
                hashCode = (hashCode * 397) ^ GrantAccessWhileDisarmed.GetHashCode();
                hashCode = (hashCode * 397) ^ DisarmAreaWithtoken.GetHashCode();
                hashCode = (hashCode * 397) ^ DisarmOnlyTheinterior.GetHashCode();
                hashCode = (hashCode * 397) ^ RunCustomFunctionArmed.GetHashCode();
                hashCode = (hashCode * 397) ^ RunCustomFunctionDisarmed.GetHashCode();
                hashCode = (hashCode * 397) ^ DoorControll.GetHashCode();
                hashCode = (hashCode * 397) ^ ServiceMenu.GetHashCode();
                hashCode = (hashCode * 397) ^ Stay1Arm.GetHashCode();
                hashCode = (hashCode * 397) ^ Stay2Arm.GetHashCode();
                hashCode = (hashCode * 397) ^ AwayArm.GetHashCode();
                hashCode = (hashCode * 397) ^ Isolate.GetHashCode();
                // Last property folded in; it must stay aligned with the last comparison in the
                // protected Equals.
                hashCode = (hashCode * 397) ^ Unisolate.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Inside this class a two-argument Equals resolves to the static object.Equals, which
        /// returns true when both are the same reference or both null, false when only one is null,
        /// and otherwise calls the virtual Equals(object) above.
        /// </summary>
        public static bool operator ==(AuthorityLevel left, AuthorityLevel right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Defined as the exact negation of ==, so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(AuthorityLevel left, AuthorityLevel right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Prints only the number and name, so two levels with different flags can produce the same
        /// text; a null Name prints as empty.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(LevelNumber)}: {LevelNumber}, {nameof(Name)}: {Name}";
        }
    }
}
