/*
 * Groups raw byte array entries under one panel-initiated event type, and leaves decoding to later
 * code. The entry list starts empty.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    public class PanelInitiatedEventGroup
    {
        public PanelInitiatedEventGroup()
        {
            Entries = new List<byte[]>();
        }

        public PanelInitiatedEventTypes PanelInitiatedEventType { get; set; }
        public List<byte[]> Entries { get; set; }

        public override string ToString()
        {
            // Prints the type and the entry count, for example a type followed by "[3]" for three
            // entries.
            return $"{PanelInitiatedEventType} [{Entries.Count}]";
        }
    }
}
