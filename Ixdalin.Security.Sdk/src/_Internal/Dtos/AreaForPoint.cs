/*
 * Links a point number to an area number; ToString gives, for example, "PointNumber: 4,
 * AreaNumber: 1".
 */
namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class AreaForPoint
    {
        public int PointNumber { get; set; }

        public int AreaNumber { get; set; }

        public override string ToString()
        {
            return $"{nameof(this.PointNumber)}: {this.PointNumber}, {nameof(this.AreaNumber)}: {this.AreaNumber}";
        }
    }
}
