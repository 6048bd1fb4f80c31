/*
 * Finds the configured entities whose cached text no longer matches the panel's text. The panel
 * sends one CRC for each block of Granularity consecutive entity numbers; each block's text is
 * rebuilt from the cache, its CRC is computed with the injected calculator, and the two are
 * compared. On a mismatch, every configured entity in that block is reported as out of date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;

using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Services
{
    internal class TextChangedService : ITextChangedService
    {
        private readonly ICrcCalculator _crcCalculator;

        public TextChangedService(ICrcCalculator crcCalculator)
        {
            _crcCalculator = crcCalculator;
        }

        static readonly ILog Log = LogManager.GetLogger(nameof(TextChangedService));

        public List<int> FindEntitiesNeedingTextUpdate(
            List<int> configuredEntityNumbers,
            List<EntityText> cachedEntityText,
            TextCrcsReply panelTextCrcsReply)
        {
            var entityNumbersOutOfDate = new List<int>();
            if (Log.IsDebugEnabled) Log.Debug($"_configuredIds: {string.Join(", ", configuredEntityNumbers)}");
            for (var i = 0; i < panelTextCrcsReply.CRCs.Count; i += 1)
            {
                // Entity numbers start at 1: with Granularity 8, block 0 covers 1 to 8 and block 1
                // covers 9 to 16.
                var groupStartNumber = i * panelTextCrcsReply.Granularity + 1;
                var groupEndNumber = (i + 1) * panelTextCrcsReply.Granularity;
                var entityNumbersInGroup = configuredEntityNumbers.Where(
                    ci => ci >= groupStartNumber && ci <= groupEndNumber).ToList();
                // Cached texts are joined in ascending number order with no separator; entities
                // with no cached text add nothing, and a block with no matches yields an empty
                // string that is still checked.
                var groupText = cachedEntityText.Where(
                    t => entityNumbersInGroup.Contains(t.Number)).OrderBy(
                        t => t.Number).Select(t => t.Text).Aggregate(string.Empty, (current, text) => current + text);
                Log.Info($"Group {i} - Start: {groupStartNumber} End: {groupEndNumber} - Checking update for {string.Join(",", entityNumbersInGroup)}; group text = {groupText}");
                var calculatedCrc = _crcCalculator.Calculate(groupText);
                if (calculatedCrc != panelTextCrcsReply.CRCs[i])
                {
                    Log.Info($"Crcs don't match - panel: {panelTextCrcsReply.CRCs[i]}, cache: {calculatedCrc}");
                    // Numbers are added in the order of the configured list; configured numbers
                    // beyond the last reported block are never returned.
                    entityNumbersOutOfDate.AddRange(entityNumbersInGroup);
                }
            }

            return entityNumbersOutOfDate;
        }
    }
}
