/*
 * Identifies the connected panel and builds one panel characteristics service, which is cached
 * after the first success. Make tries three requests in turn: a format 7 characteristics request,
 * then a format 3 identity-with-feature-bits request, then a plain format 2 identity request, and
 * the first successful reply supplies the characteristics bytes. The format 2 path decodes the
 * identity reply and, only for automation protocol version 5.46.0, fills in fixed command,
 * feature, protocol and pie bit tables. Any other outcome throws ConnectionFailedException, which
 * leaves the cache empty, so a later call starts over.
 */
#region using

using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

#endregion

namespace Ixdalin.Security.Sdk._Internal.Factories
{
    internal class PanelCharacteristicsServiceFactory : IPanelCharacteristicsServiceFactory
    {
        private readonly IFunctionHandlerFactory _functionHandlerFactory;
        /// <summary>
        /// This stays null until Make succeeds and is assigned only in Make's three success
        /// returns.
        /// </summary>
        private IPanelCharacteristicsService _panelCharacteristicsService;

        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Factories.IPanelCharacteristicsServiceFactory");

        public PanelCharacteristicsServiceFactory(IFunctionHandlerFactory functionHandlerFactory)
        {
            _functionHandlerFactory = functionHandlerFactory;
        }

        /// <summary>
        /// Reads the identity reply as follows: byte 0 is the product id; bytes 1–4, 5–8 and 9–12
        /// are three four-byte versions; byte 13 holds busy flags in bits 0, 1 and 2. On any result
        /// other than Success the fields keep their defaults, and on Success ReplyData needs at
        /// least 14 bytes.
        /// </summary>
        private static WhatAreYouReply DecodeWhatAreYouReply(ICommand command)
        {
            WhatAreYouReply reply = new WhatAreYouReply(command);
            if (reply.Command.ActionResult == ActionResults.Success)
            {
                reply.ProductId = (ProductIds) command.ReplyData[0];
                reply.RpsProtocolVersion = GetVersionFromBytes(command.ReplyData.Skip(1).Take(4));
                reply.AutomationProtocolVersion = GetVersionFromBytes(command.ReplyData.Skip(5).Take(4));
                reply.ExecuteProtocolVersion = GetVersionFromBytes(command.ReplyData.Skip(9).Take(4));
                reply.BusyWithRps = (command.ReplyData[13] & 0x01) == 0x01;
                reply.BusyWithAutomation = (command.ReplyData[13] & 0x02) == 0x02;
                reply.BusyWithApplication = (command.ReplyData[13] & 0x04) == 0x04;
            }
            return reply;
        }

        /// <summary>
        /// Bytes 0 and 1 pass through as they are, and bytes 2 and 3 form one little-endian number
        /// with byte 3 high; for example, {5, 46, 16, 1} gives (5, 46, 1*256+16 = 272). Any length
        /// other than four throws ArgumentException.
        /// </summary>
        internal static IxdalinVersion GetVersionFromBytes(System.Collections.Generic.IEnumerable<byte> versionBytes)
        {
            // An array argument is used as it is; a Skip/Take sequence is turned into an array
            // here.
            var arrayBytes = versionBytes as byte[] ?? versionBytes.ToArray();
            if (arrayBytes.Length != 4)
                throw new ArgumentException("<{_sessionId}> Version should be 4 bytes", nameof(versionBytes));
            return new IxdalinVersion(arrayBytes[0], arrayBytes[1], arrayBytes[3]*256 + arrayBytes[2]);
        }

        public async Task<IPanelCharacteristicsService> Make()
        {
            if (_panelCharacteristicsService != null)
            {
                Log.Info("PanelCharacteristicsService already created. Returning existing instance");
                return _panelCharacteristicsService;
            }
            Log.Info("PanelCharacteristics not already created. Attempt to get Panel Characteristics using WhatAreYou format 7");
            var panelCharFormat7Reply = await _functionHandlerFactory.CreateNewPanelCharacteristicsBytesFunctionsHandler().HandleAsync(new PanelCharacteristicsBytesFunction());

            // Only Success counts; any other result, including null, falls through to the next
            // format.
            if (panelCharFormat7Reply.Command.ActionResult == ActionResults.Success)
            {
                return _panelCharacteristicsService = new PanelCharacteristicsService(panelCharFormat7Reply.PanelCharacteristicsBytes);
            }
            Log.Info(string.Format("Unable to use format 7: {0}. Attempt to get Panel Characteristics using WhatAreYou format 3", panelCharFormat7Reply.Command.ActionResult.GetValueOrDefault()));
            // The format 3 handler is given the same PanelCharacteristicsBytesFunction request
            // type as format 7.
            var panelCharFormat3Reply = await _functionHandlerFactory.CreateNewPanelIdentityWithFeatureBitsFunctionHandler().HandleAsync(new PanelCharacteristicsBytesFunction());
            if (panelCharFormat3Reply.Command.ActionResult == ActionResults.Success)
            {
                return _panelCharacteristicsService = new PanelCharacteristicsService(panelCharFormat3Reply.PanelCharacteristicsBytes);
            }
            Log.Info(string.Format("Unable to use format 3: {0}. Attempt to get Panel Characteristics using WhatAreYou format 2", panelCharFormat3Reply.Command.ActionResult.GetValueOrDefault()));
            var panelIdentityReply = await _functionHandlerFactory.CreateNewPanelIdentityFunctionHandler().HandleAsync(new PanelIdentityFunction());
            if (panelIdentityReply.Command.ActionResult == ActionResults.Success)
            {
                // Decoding happens only after the request has succeeded, so the Success branch of
                // DecodeWhatAreYouReply runs and reads bytes 0–13.
                var whatAreYouReply = DecodeWhatAreYouReply(panelIdentityReply.Command);
                // Only a version equal to (5, 46, 0) takes this path; any other version, older or
                // newer, throws UnsupportedPanelVersion below.
                if (whatAreYouReply.AutomationProtocolVersion == new IxdalinVersion(5, 46, 0))
                {
                    var panelCharacteristicsBytes = new PanelCharacteristicsBytes
                    {
                        PanelInfoBytes = panelIdentityReply.Command.ReplyData.Concat(new byte[] { 0, 0, 0, 0 }).ToArray(),
                        CommandBits = _panelCharacteristicsBytes_5_46.CommandBits,
                        FeatureBits = _panelCharacteristicsBytes_5_46.FeatureBits,
                        ProtocolBits = _panelCharacteristicsBytes_5_46.ProtocolBits,
                        PieBits = _panelCharacteristicsBytes_5_46.PieBits
                    };
                    return _panelCharacteristicsService = new PanelCharacteristicsService(panelCharacteristicsBytes);
                }
                throw new ConnectionFailedException(ActionResults.UnsupportedPanelVersion,string.Format("The earliest automation protocol version supported is 5.46. This panel has version {0}",whatAreYouReply.AutomationProtocolVersion));

            }
            throw new ConnectionFailedException(ActionResults.ConnectionFailed, "Unable to identify the panel.");
        }

        /// <summary>
        /// Fixed characteristics for 5.46 panels: 22 command bytes and one byte each for the pie,
        /// feature and protocol bits.
        /// </summary>
        private readonly PanelCharacteristicsBytes _panelCharacteristicsBytes_5_46 = new PanelCharacteristicsBytes()
                {
                    CommandBits = new byte[] { 195, 239, 253, 159, 253, 95, 255, 255, 255, 255, 255, 255, 255, 249, 255, 255, 32, 0, 0, 3, 239, 127 },
                    PieBits = new byte[] { 255 },
                    FeatureBits = new byte[] { 192 },
                    ProtocolBits = new byte[] { 224 }
                };
    }
}
