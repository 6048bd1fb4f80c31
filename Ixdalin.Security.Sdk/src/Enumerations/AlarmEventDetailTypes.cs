/*
 * Tells what an alarm event detail refers to: a point, a keypad or a user, numbered 0 to 2.
 */
namespace Ixdalin.Security.Sdk.Enumerations
{
    public enum AlarmEventDetailTypes
    {
        Point = 0,
        Keypad = 1,
        User = 2,
    }
}
