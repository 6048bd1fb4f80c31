/*
 * Event reporting new text for a panel entity, identified by its text type and number; the setters
 * are private, so the constructor's values stay fixed.
 */
using System;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class EntityTextChangedEvent : PanelMessageBase
    {
        public EntityTextTypes EntityTextTypes { get; private set; }
        public Int32 EntityNumber { get; private set; }
        public String EntityText { get; private set; }

        public EntityTextChangedEvent(int sessionId, EntityTextTypes entityTextTypes, int entityNumber,
            string entityText) : base(sessionId)
        {
            EntityTextTypes = entityTextTypes;
            EntityNumber = entityNumber;
            EntityText = entityText;
        }
    }
}
