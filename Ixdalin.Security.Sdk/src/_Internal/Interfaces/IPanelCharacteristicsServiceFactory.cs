/*
 * Asynchronously produces a panel characteristics service from the feature bits library.
 */
using System.Threading.Tasks;
using Ixdalin.FeatureBits;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IPanelCharacteristicsServiceFactory {
        Task<IPanelCharacteristicsService> Make();
    }
}
