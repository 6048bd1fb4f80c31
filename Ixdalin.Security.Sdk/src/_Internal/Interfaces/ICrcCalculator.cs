/*
 * Computes an integer CRC value from a text string.
 */
namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface ICrcCalculator {
        int Calculate(string text);
    }
}
