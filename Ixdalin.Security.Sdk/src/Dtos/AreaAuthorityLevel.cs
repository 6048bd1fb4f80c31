/*
 * Pairs an area number with an authority level for that area.
 */
namespace Ixdalin.Security.Sdk.Dtos
{
    public class AreaAuthorityLevel
    {
        public int AreaNumber { get; set; }
        public int AuthorityLevel { get; set; }
    }
}
