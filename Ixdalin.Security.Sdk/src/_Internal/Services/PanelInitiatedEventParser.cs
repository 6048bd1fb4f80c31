/*
 * Splits a raw panel message into groups of event entries. After skipping a three-byte header, it
 * repeatedly reads a type byte and an entry count, then cuts that many entries from the rest of
 * the buffer. Fixed-length types take BytesPerEntry bytes per entry; variable-length types add a
 * two-byte length stored in the last two bytes of the fixed part. Groups are returned in message
 * order, and truncated data or an unknown type ends in an InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Enumerations;

using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Services
{
    internal class PanelInitiatedEventParser : IPanelInitiatedEventParser
    {
        public List<PanelInitiatedEventGroup> ParsePanelInitiatedMessage(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // Five bytes is the three-byte header plus one group's type and count bytes.
            if (buffer.Length < 5)
            {
                throw new InvalidOperationException("A panel initiated event message must be at least 5 bytes.");
            }
            // The three header bytes are dropped and not interpreted here.
            byte[] dataBuffer = buffer.Skip(3).ToArray();
            List<PanelInitiatedEventGroup> panelInitiatedEventGroups = new List<PanelInitiatedEventGroup>();
            // Every group consumes at least its two header bytes, so the loop always moves forward
            // until the buffer is empty.
            while (dataBuffer.Any())
            {
                byte eventTypeId = dataBuffer.First();
                Log.Info($"Parsing PIE Type {eventTypeId}");
                var panelInitiatedEventGroup = new PanelInitiatedEventGroup();
                panelInitiatedEventGroup.PanelInitiatedEventType = Enumeration.FindByValue<PanelInitiatedEventTypes>(eventTypeId);
                if (dataBuffer.Length < 2)
                {
                    throw new InvalidOperationException("A panel initiated event group header is incomplete.");
                }
                var numberOfEntriesInGroup = dataBuffer.Skip(1).First();
                // Removes the type and count bytes so the buffer starts at the first entry.
                dataBuffer = dataBuffer.Skip(2).ToArray();
                for (var i = 0; i < numberOfEntriesInGroup; i += 1)
                {
                    if (panelInitiatedEventGroup.PanelInitiatedEventType == null)
                    {
                        throw new InvalidOperationException($"Unknown panel initiated event type {eventTypeId}.");
                    }
                    int numberOfBytesInEntry = panelInitiatedEventGroup.PanelInitiatedEventType.BytesPerEntry;
                    if (panelInitiatedEventGroup.PanelInitiatedEventType.IsVariableLength)
                    {
                        // The fixed part needs at least two bytes to hold the length, and all of
                        // it must be present.
                        if (numberOfBytesInEntry < 2 || dataBuffer.Length < numberOfBytesInEntry)
                        {
                            throw new InvalidOperationException("A panel initiated event entry is incomplete.");
                        }
                        // The byte two before the end of the fixed part is the high byte: with
                        // BytesPerEntry 4 and 0x01 at position 2, the length becomes 4 + 256 =
                        // 260.
                        numberOfBytesInEntry = numberOfBytesInEntry + (dataBuffer.Skip(numberOfBytesInEntry - 2).First() * 256);                        
                        if (dataBuffer.Length < numberOfBytesInEntry)
                        {
                            throw new InvalidOperationException("A panel initiated event entry is incomplete.");
                        }
                        // The low byte is the last byte of the fixed part, so the 260 in that
                        // example adds position 3 (0x05) to give 265.
                        numberOfBytesInEntry = numberOfBytesInEntry + dataBuffer.Skip(panelInitiatedEventGroup.PanelInitiatedEventType.BytesPerEntry - 1).First();                        
                    }
                    // Each entry is copied with its fixed part included, then the rest of the
                    // buffer is rebuilt as a new array.
                    panelInitiatedEventGroup.Entries.Add(dataBuffer.Take(numberOfBytesInEntry).ToArray());
                    dataBuffer = dataBuffer.Skip(numberOfBytesInEntry).ToArray();
                }
                panelInitiatedEventGroups.Add(panelInitiatedEventGroup);
            }
            return panelInitiatedEventGroups;
        }

        static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Services" + nameof(IPanelInitiatedEventParser));
    }
}
