/*
 * Panel message carrying a DateTime for a session, stored exactly as it is passed in.
 */
using System;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PanelTimeEvent : PanelMessageBase
    {
        public DateTime PanelTime { get; set; }

        public PanelTimeEvent(int sessionId, DateTime panelTime): base(sessionId)
        {
            PanelTime = panelTime;
        }
    }
}
