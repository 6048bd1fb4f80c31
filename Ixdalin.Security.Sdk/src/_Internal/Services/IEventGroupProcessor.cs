/*
 * Processes a list of panel-initiated event groups asynchronously, the same type that
 * IPanelInitiatedEventParser returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Services {
    internal interface IEventGroupProcessor {
        Task ProcessPanelInitiatedEventGroupsAsync(List<PanelInitiatedEventGroup> eventGroups);
    }
}
