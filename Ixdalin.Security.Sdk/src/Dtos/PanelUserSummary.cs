/*
 * Pairs a panel user number with its name; it keeps reference equality because it overrides
 * neither Equals nor GetHashCode.
 */
namespace Ixdalin.Security.Sdk.Dtos
{
    public class PanelUserSummary
    {
        public int UserNumber { get; set; }
        public string Name { get; set; }
    }
}
