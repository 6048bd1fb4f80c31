/*
 * Carries a point's number and text, the number of its area and the language of that text.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class PointMetadata
    {
        public int Number { get; set; }
        public string Text { get; set; }
        public int AreaNumber { get; set; }
        public Languages Language { get; set; }
    }
}
