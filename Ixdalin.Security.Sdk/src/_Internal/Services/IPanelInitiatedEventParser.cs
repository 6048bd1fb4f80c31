/*
 * Parses the raw byte buffer of a panel-initiated message into a list of event groups.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Services {
    internal interface IPanelInitiatedEventParser {
        List<PanelInitiatedEventGroup> ParsePanelInitiatedMessage(byte[] buffer);
    }
}
