/*
 * Reply describing the panel's identity: a product id, three protocol versions and three busy
 * flags, all filled through setters after construction.
 */
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class WhatAreYouReply : IPanelReply
    {
        public WhatAreYouReply(ICommand command) => Command = command;

        public ProductIds ProductId { get; set; }

        public IxdalinVersion RpsProtocolVersion { get; set; }

        public IxdalinVersion AutomationProtocolVersion { get; set; }
        public IxdalinVersion ExecuteProtocolVersion { get; set; }

        /// <summary>
        /// Each busy flag is set independently; nothing here keeps them mutually exclusive.
        /// </summary>
        public bool BusyWithRps { get; set; }

        public bool BusyWithAutomation { get; set; }
        public bool BusyWithApplication { get; set; }

        /// <summary>
        /// Produces multi-line text: the product id and each version on their own lines, then the
        /// three busy flags comma-separated on the last line.
        /// </summary>
        public override string ToString() => $"{nameof(ProductId)}: {ProductId}\n{nameof(RpsProtocolVersion)}: {RpsProtocolVersion}\n{nameof(AutomationProtocolVersion)}: {AutomationProtocolVersion}\n{nameof(ExecuteProtocolVersion)}: {ExecuteProtocolVersion}\n{nameof(BusyWithRps)}: {BusyWithRps}, {nameof(BusyWithAutomation)}: {BusyWithAutomation}, {nameof(BusyWithApplication)}: {BusyWithApplication}";

        public ICommand Command { get; private set; }
    }
}
