/*
 * Queries over a panel's characteristics reply: formats per command, panel identity, and whether a
 * feature or PIE bit is set.
 */
using System.Collections.Generic;
using Ixdalin.FeatureBits.Dtos;

namespace Ixdalin.FeatureBits
{
    public interface IPanelCharacteristicsService
    {
        IEnumerable<CommandFormat> GetSupportedFormatsForCommand(CommandCodes commandCode);
        PanelInfo GetPanelInfo();
        bool IsFeatureOn(FeatureCodes featureCode);
        bool IsPieSupported(PieCodes pieCode);
    }
}
