/*
 * Compares configured entity numbers, cached entity text and the panel's text CRC reply, and
 * returns the entity numbers whose text needs updating.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface ITextChangedService {
        List<int> FindEntitiesNeedingTextUpdate(
            List<int> configuredEntityNumbers,
            List<EntityText> cachedEntityText,
            TextCrcsReply panelTextCrcsReply);
    }
}
