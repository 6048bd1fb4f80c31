/*
 * A format number that a panel command supports, from 1 through 8.
 */
namespace Ixdalin.FeatureBits.Dtos
{
    public class CommandFormat
    {
        public int FormatNumber { get; set; }
    }
}
