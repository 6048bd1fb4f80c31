/*
 * Names a panel event to request, with an interval and a metadata retrieval period, both in
 * seconds. The constructor defaults them to 5 and 60, and ToString prints all three values.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class RequestedEvent
    {
        public RequestedEvent()
        {
            IntervalInSeconds = 5;
            MetadataRetrievalSeconds = 60;
        }

        public PanelEvents PanelEvent { get; set; }

        public int IntervalInSeconds { get; set; }
        public int MetadataRetrievalSeconds { get; set; }

        public override string ToString()
        {
            return $"{nameof(PanelEvent)}: {PanelEvent}, {nameof(IntervalInSeconds)}: {IntervalInSeconds}, {nameof(MetadataRetrievalSeconds)}: {MetadataRetrievalSeconds}";
        }
    }
}
