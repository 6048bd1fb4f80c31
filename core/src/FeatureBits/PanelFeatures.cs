/*
 * Declares an empty public class, with no members, in the Ixdalin.FeatureBits namespace.
 */
namespace Ixdalin.FeatureBits
{
    public class PanelFeatures
    {
    }
}
