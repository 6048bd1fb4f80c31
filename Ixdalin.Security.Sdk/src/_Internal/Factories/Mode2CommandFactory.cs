/*
 * Builds the byte frames that one session sends to a panel, and gives each frame a DecodeReply
 * delegate that turns the panel's reply into SDK objects. Each Make method creates a Command
 * stamped with the session id read at construction and fills CommandBytes, mostly as a standard
 * frame: type byte, a length that counts the bytes after the length byte, a command byte, then
 * arguments. Parsing waits until DecodeReply is invoked, when it reads ReplyData or ReplyBytes and
 * ActionResult from that same command. Features arrives later through a FeaturesEvent for this
 * session, and area-state, user add, user edit and user-request decoding read it. Batch commands
 * join several standard frames, each without its leading type byte, under a header with a two-byte
 * length and a command count, and split the reply back using one-byte length prefixes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.Security.Sdk._Internal.AutoMapping;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Operations;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using ServiceStack.Logging;
using User = Ixdalin.Security.Sdk._Internal.Dtos.User;

namespace Ixdalin.Security.Sdk._Internal.Factories
{
    /// <summary>
    /// Each instance is tied to one session; apart from Features, nothing changes after
    /// construction, and each Make call returns a new command object that shares no state with
    /// earlier ones.
    /// </summary>
    internal class Mode2CommandFactory : ICommandFactory
    {
        /// <summary>
        /// One logger is shared by all instances, so the session id is written into many messages
        /// to tell sessions apart in the log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Factories.Mode2CommandFactory");

        /// <summary>
        /// Read once from the session info provider; it is passed into every command and used to
        /// filter FeaturesEvents on the bus.
        /// </summary>
        private readonly int _sessionId;
        /// <summary>
        /// Each entry builds a fresh command when invoked and yields its bytes without the leading
        /// type byte, so each batch gets new frames rather than reusing earlier ones.
        /// </summary>
        private readonly List<Func<IEnumerable<byte>>> _batchConfigureItemCommands;

        /// <summary>
        /// Stays null until a FeaturesEvent for this session arrives. Area states, user add and
        /// edit, and user-request decoding dereference it with no null check, so they need the
        /// event to have been received first.
        /// </summary>
        public Features Features { get; set; }

        /// <summary>
        /// The configured-item builders of the batch are in the order areas, cameras, doors,
        /// outputs, points, each a standard frame without its leading 0x01.
        /// </summary>
        public Mode2CommandFactory(ISessionInfoProvider sessionInfoProvider, IMessageBus messageBus)
        {
            // The id is captured here and never re-read, so later changes to the provider's
            // SessionInfo do not affect this factory.
            _sessionId = sessionInfoProvider.SessionInfo.Id;
            // The subscription keeps running for the life of the bus; every matching event
            // replaces Features, so the latest event wins.
            messageBus.GetEvent<FeaturesEvent>().Where(MatchesSessionId).Subscribe(OnFeaturesEvent);
            // The list order sets the order of sub-frames in the batch and lets
            // MakeBatchConfiguredItemCommand skip leading builders by count.
            _batchConfigureItemCommands = new List<Func<IEnumerable<byte>>>
            {
                () => MakeConfiguredAreasCommand().CommandBytes.Skip(1),
                () => MakeConfiguredCamerasCommand().CommandBytes.Skip(1),
                () => MakeConfiguredDoorsCommand().CommandBytes.Skip(1),
                () => MakeConfiguredOutputsCommand().CommandBytes.Skip(1),
                () => MakeConfiguredPointsCommand().CommandBytes.Skip(1)
            };
        }

        /// <summary>
        /// Events for other sessions on the same bus are dropped here, so one factory never takes
        /// another session's Features.
        /// </summary>
        private bool MatchesSessionId(FeaturesEvent x)
        {
            return x.SessionId == _sessionId;
        }

        private void OnFeaturesEvent(FeaturesEvent featuresEvent)
        {
            Log.Info("Received FeaturesEvent");

            // The whole Features object is replaced, not merged; a null in the event makes
            // Features null again, which the next log line records.
            Features = featuresEvent.Features;

            Log.Info($"Features is null: {Features == null}");
        }

        #region _05DF_Connect
        /// <summary>
        /// Frame: type, length, command byte, user type, then one byte per password character. For
        /// password "1234" the array is 9 bytes, the length byte is 7, the characters sit in bytes
        /// 4 to 7, and byte 8 is left at zero.
        /// </summary>
        public ICommand MakeMode2ConnectionCommand(Mode2ConnectionUsers userType, string password)
        {
            var command = new Command("Mode2 ConnectionCommand", CommandTypes.Standard, _sessionId);

            // Each char is cast straight to a byte, so only its low 8 bits are sent.
            var passwordChars = password.ToCharArray();

            // Sized as the four header bytes plus one per character plus one more, which no later
            // write touches.
            command.CommandBytes = new byte[password.Length + 5];
            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            // Length counts everything after the length byte: 9 - 2 = 7 in the "1234" example.
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x06;
            command.CommandBytes[3] = (byte)userType;
            var i = 4;
            foreach (var passwordChar in passwordChars)
            {
                command.CommandBytes[i++] = (byte)passwordChar;
            }

            // Display text shows the four header bytes, then one "[XX]" for each byte after them,
            // the trailing zero included, so the password never reaches logs through this
            // delegate.
            command.CommandBytesForDisplay += () =>
                {
                    var sb = new StringBuilder(command.CommandBytes.Take(4).ToFormattedString());
                    for (int pwdIndex = 4; pwdIndex < command.CommandBytes.Length; pwdIndex++)
                    {
                        sb.Append("[XX]");
                    }

                    return sb.ToString();
                };

            command.DecodeReply = () =>
                {
                    // The first reply byte is the result code; reply codes 0x00 and 0x01 both
                    // count as success, 0x02 as a bad password, and any other value is cast
                    // directly to ActionResults.
                    switch (command.ReplyData[0])
                    {
                        case 0x00:
                            command.ActionResult = ActionResults.Success;
                            break;
                        case 0x01:
                            command.ActionResult = ActionResults.Success;
                            break;
                        case 0x02:
                            command.ActionResult = ActionResults.InvalidPassword;
                            break;
                        default:
                            command.ActionResult = (ActionResults)command.ReplyData[0];
                            break;
                    }

                    return Task.FromResult<object>(new CommandReply(command));
                };

            return command;
        }
        #endregion _05DF_Connect

        #region _05D0_Disconnect
        /// <summary>
        /// Fixed three-byte frame with no arguments; the reply carries only the action result.
        /// </summary>
        public ICommand MakeTerminateSessionCommand()
        {
            var command = new Command("Terminate Session", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x05 }
            };

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _05D0_Disconnect

        #region _051E_GetPanelTime
        public ICommand MakeGetPanelTimeCommand()
        {
            var command = new Command("PanelTime", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x12 }
            };

            // The reply is read positionally without checking ActionResult, so a failed or short
            // reply fails in the indexing or in the DateTime constructor.
            command.DecodeReply = () =>
            {
                var bytes = command.ReplyData;
                // Byte 3 is the hour; the panel can report 24, which DateTime rejects, so it
                // becomes hour 0 of the same day.
                var hour = bytes[3];
                if (hour == 24)
                {
                    hour = 0;
                }

                // Layout: month, day, years since 2000, hour, minute; seconds are always 0. Reply
                // 3,4,25,24,5 gives 4 March 2025 00:05.
                return Task.FromResult<object>(new DateTime(2000 + bytes[2], bytes[0], bytes[1], hour, bytes[4], 0));
            };

            return command;
        }
        #endregion _051E_GetPanelTime

        #region _0511_SetPanelTime
        public ICommand MakeSetPanelTimeCommand(DateTime dateTime)
        {
            // The year is sent as a single byte offset from 2000, so the allowed range 2010 to
            // 2041 becomes 10 to 41.
            if ((dateTime.Year < 2010) || (dateTime.Year > 2041))
            {
                throw new ArgumentOutOfRangeException("dateTime", dateTime, $"<{_sessionId}> Year must be between 2010 and 2041");
            }

            // Frame: type, length 6, command byte, month, day, year - 2000, hour, minute; seconds
            // are not sent. For 4 March 2025 13:05 the arguments are 3, 4, 25, 13, 5.
            var command = new Command(string.Format("Set panel time [{0:M/d/yyyy HH:mm:ss}]", dateTime), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new[]
                {
                    (byte)0x01, (byte)0x06, (byte)0x11, (byte)dateTime.Month, (byte)dateTime.Day, (byte)(dateTime.Year - 2000), (byte)dateTime.Hour, (byte)dateTime.Minute
                }
            };

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0511_SetPanelTime

        #region _05F3_WhatAreYou
        public ICommand MakeWhatAreYouCommand()
        {
            var command = new Command("WhatAreYou", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x02, 0x01, 0x02 }
            };

            // Decoding here only wraps the command in a PanelIdentityByteReply; the field-by-field
            // layout is in DecodeWhatAreYouReply below.
            command.DecodeReply = () => Task.FromResult<object>(new PanelIdentityByteReply(command));

            return command;
        }

        /// <summary>
        /// Only a successful reply is parsed: byte 0 is the product id, bytes 1–4, 5–8 and 9–12 are
        /// three four-byte versions, and byte 13 holds three busy flags in bits 0, 1 and 2. For
        /// byte 13 equal to 5, RPS and application are busy and automation is not.
        /// </summary>
        private static WhatAreYouReply DecodeWhatAreYouReply(ICommand command)
        {
            var reply = new WhatAreYouReply(command);
            if (reply.Command.ActionResult == ActionResults.Success)
            {
                reply.ProductId = (ProductIds)command.ReplyData[0];
                reply.RpsProtocolVersion = GetVersionFromBytes(command.ReplyData.Skip(1).Take(4));
                reply.AutomationProtocolVersion = GetVersionFromBytes(command.ReplyData.Skip(5).Take(4));
                reply.ExecuteProtocolVersion = GetVersionFromBytes(command.ReplyData.Skip(9).Take(4));
                reply.BusyWithRps = (command.ReplyData[13] & 1) == 1;
                reply.BusyWithAutomation = (command.ReplyData[13] & 2) == 2;
                reply.BusyWithApplication = (command.ReplyData[13] & 4) == 4;
            }

            return reply;
        }
        #endregion _05F3_WhatAreYou

        #region _05F2_PanelIdentityWithFeatureBits
        public ICommand MakePanelIdentityWithFeatureBitCommand()
        {
            var command = new Command("PanelIdentityWithFeatureBits", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x02, 0x01, 0x03 }
            };

            command.DecodeReply += () =>
                {
                    // On a failed result the reply is returned with its characteristics left as
                    // the reply type's defaults.
                    var reply = new PanelCharacteristicsBytesReply(command);
                    if (reply.Command.ActionResult != ActionResults.Success)
                    {
                        return Task.FromResult<object>(reply);
                    }

                    // The first 23 reply bytes are panel info; byte 23 packs both feature and
                    // protocol bits, and everything after it is command bits.
                    reply.PanelCharacteristicsBytes.PanelInfoBytes = command.ReplyData.Take(23).ToArray();
                    // The low three bits move to the top of one byte. For byte 23 = 0xAB, 0xAB <<
                    // 5 is 0x1560, and the byte cast keeps 0x60.
                    reply.PanelCharacteristicsBytes.FeatureBits = new byte[] { (byte)(command.ReplyData[23] << 5) };
                    // Shifting right then left by three clears the low three bits and keeps the
                    // top five: 0xAB gives 0xA8.
                    reply.PanelCharacteristicsBytes.ProtocolBits = new byte[] { (byte)((command.ReplyData[23] >> 3) << 3) };
                    reply.PanelCharacteristicsBytes.CommandBits = command.ReplyData.Skip(24).ToArray();
                    // This reply format carries no PIE bits, so a single 0xFF byte is set in their
                    // place.
                    reply.PanelCharacteristicsBytes.PieBits = new byte[] { 0xFF };
                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _05F2_PanelIdentityWithFeatureBits

        #region _05F7_PanelCharacteristics
        /// <summary>
        /// Unlike the fixed layout above, this reply is five length-prefixed fields in turn: panel
        /// info, command bits, protocol bits, feature bits, PIE bits.
        /// </summary>
        public ICommand MakePanelCharacteristicsCommand()
        {
            var command = new Command("PanelCharacteristics", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] {0x01, 0x02, 0x01, 0x07}
            };

            command.DecodeReply += () => {
                Log.Info(string.Format("MakePanelCharacteristicsCommand panel response {0}; ActionResult: {1}", command.ReplyData.ToFormattedString(), command.ActionResult));
                var reply = new PanelCharacteristicsBytesReply(command);
                if (reply.Command.ActionResult != ActionResults.Success) return Task.FromResult<object>(reply);

                // lengthPointer always points at a length byte; each field is the next
                // ReplyData[lengthPointer] bytes after it.
                var lengthPointer = 0;
                Log.Info(string.Format("PanelInfo: lengthPointer = {0}, lengthValue - {1}", lengthPointer, reply.Command.ReplyData[lengthPointer]));
                Log.Info(reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray().ToFormattedString());
                reply.PanelCharacteristicsBytes.PanelInfoBytes = reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray();
                // Step past the length byte and its field. For a reply starting 02 AA BB 01 CC,
                // panel info is AA BB, the pointer moves from 0 to 3, the command bits are CC, and
                // the pointer then becomes 5.
                lengthPointer += reply.Command.ReplyData[lengthPointer] + 1;

                Log.Info(string.Format("Command: lengthPointer = {0}, lengthValue - {1}", lengthPointer, reply.Command.ReplyData[lengthPointer]));
                Log.Info(reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray().ToFormattedString());
                reply.PanelCharacteristicsBytes.CommandBits = reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray();
                lengthPointer += reply.Command.ReplyData[lengthPointer] + 1;

                Log.Info(string.Format("Protocol: lengthPointer = {0}, lengthValue - {1}", lengthPointer, reply.Command.ReplyData[lengthPointer]));
                Log.Info(reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray().ToFormattedString());
                reply.PanelCharacteristicsBytes.ProtocolBits = reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray();
                lengthPointer += reply.Command.ReplyData[lengthPointer] + 1;

                Log.Info(string.Format("Features: lengthPointer = {0}, lengthValue - {1}", lengthPointer, reply.Command.ReplyData[lengthPointer]));
                Log.Info(reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray().ToFormattedString());
                reply.PanelCharacteristicsBytes.FeatureBits = reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray();
                lengthPointer += reply.Command.ReplyData[lengthPointer] + 1;

                Log.Info(string.Format("PIEs: lengthPointer = {0}, lengthValue - {1}", lengthPointer, reply.Command.ReplyData[lengthPointer]));
                Log.Info(reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray().ToFormattedString());
                // The PIE field is the last one read, so the pointer is not moved again and any
                // bytes after it are ignored.
                reply.PanelCharacteristicsBytes.PieBits = reply.Command.ReplyData.Skip(lengthPointer + 1).Take(reply.Command.ReplyData[lengthPointer]).ToArray();

                Log.Info(string.Format("PanelCharacteristics format 7: {0}", reply.PanelCharacteristicsBytes));

                return Task.FromResult<object>(reply);
            };

            return command;
        }
        #endregion _05F7_PanelCharacteristics

        #region _0520_PanelState
        public ICommand MakePanelStatusCommand()
        {
            var command = new Command("PanelState", CommandTypes.Standard, _sessionId) { CommandBytes = new byte[] { 0x01, 0x01, 0x20 } };

            command.DecodeReply += () =>
                                       {
                                           // ActionResult is not checked, so the reply must hold
                                           // at least seven bytes or the First calls below throw.
                                           var bytes = command.ReplyData;

                                           // Bytes 0–2 make the firmware version and byte 3 the
                                           // product id; bytes 4, 5 and 6 are the service,
                                           // event-log and phone flag bytes.
                                           var result = new PanelState()
                                                            {
                                                                FirmwareVersion = new PanelFirmwareVersion(bytes.Take(3)),
                                                                ProductId = (ProductIds)bytes.Skip(3).First()
                                                            };

                                           var serviceFlags = bytes.Skip(4).First();
                                           var eventLogFlags = bytes.Skip(5).First();
                                           var phoneFlags = bytes.Skip(6).First();

                                           // Only bits 0x40 and 0x10 of the service flags are
                                           // read; its other bits are ignored.
                                           result.DualPhoneLines = (serviceFlags & 0x40) == 0x40;
                                           result.PanelInResetMode = (serviceFlags & 0x10) == 0x10;

                                           // Both event-log bits are read before choosing a state,
                                           // because overflow outranks the threshold: flags 0xC0
                                           // give Overflow, not ThresholdExceeded.
                                           var eventLogOverThreshold = (eventLogFlags & 0x80) == 0x80;
                                           var eventLogOverflow = (eventLogFlags & 0x40) == 0x40;
                                           result.EventLogState = EventLogStates.Ok;
                                           if (eventLogOverflow)
                                           {
                                               result.EventLogState = EventLogStates.Overflow;
                                           }
                                           else if (eventLogOverThreshold)
                                           {
                                               result.EventLogState = EventLogStates.ThresholdExceeded;
                                           }

                                           result.PointBusFailure = (eventLogFlags & 0x20) == 0x20;
                                           result.ValidLocalAccess = (eventLogFlags & 0x10) == 0x10;
                                           result.RfReceiverTrouble = (eventLogFlags & 0x08) == 0x08;
                                           result.FailedToCallRps = (eventLogFlags & 0x04) == 0x04;
                                           result.UserCodeTamper = (eventLogFlags & 0x02) == 0x02;
                                           result.SdiDeviceFailure = (eventLogFlags & 0x01) == 0x01;

                                           result.ReceiverCommunicationFailure = (phoneFlags & 0x80) == 0x80;
                                           // Bit 0x20 maps to PowerStates.Failed, and a clear bit
                                           // maps to PowerStates.Normal.
                                           result.PanelAcState = (phoneFlags & 0x20) == 0x20 ? PowerStates.Failed : PowerStates.Normal;
                                           var phoneBatteryOverThreshold = (phoneFlags & 0x08) == 0x08;
                                           var phoneBatteryMissing = (phoneFlags & 0x10) == 0x10;
                                           // As with the event log, Missing (0x10) outranks Low
                                           // (0x08): phone flags 0x18 give BatteryStates.Missing.
                                           result.PanelBatteryState = BatteryStates.Ok;
                                           if (phoneBatteryMissing)
                                           {
                                               result.PanelBatteryState = BatteryStates.Missing;
                                           }
                                           else if (phoneBatteryOverThreshold)
                                           {
                                               result.PanelBatteryState = BatteryStates.Low;
                                           }

                                           result.ParameterCheckSumFailure = (phoneFlags & 0x04) == 0x04;
                                           result.PhoneLineFailure = (phoneFlags & 0x02) == 0x02;
                                           result.ExtraRfPoint = (phoneFlags & 0x01) == 0x01;

                                           return Task.FromResult<object>(result);
                                       };

            return command;
        }
        #endregion _0520_PanelState

        #region _05DC_SetSubscriptions
        /// <summary>
        /// Builds the subscription bytes from the requested events and hands them to
        /// MakeSetSubscriptionCommand with the same format number.
        /// </summary>
        public ICommand MakeSetSubscriptionsCommand(List<RequestedEvent> requestedEvents, int commandFormat)
        {
            Log.Info(string.Format("SetSubscriptions command format = {0}", commandFormat));
            int configurationBytesLength;
            // The format sets the array size: 1→10, 2→12, 3→13, 4→14, 5→15 bytes; any other format
            // throws before a frame is built.
            switch (commandFormat)
            {
                case 1:
                    configurationBytesLength = 10;
                    break;
                case 2:
                    configurationBytesLength = 12;
                    break;
                case 3:
                    configurationBytesLength = 13;
                    break;
                case 4:
                    configurationBytesLength = 14;
                    break;
                case 5:
                    configurationBytesLength = 15;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("SetSubscriptions format {0} not supported", commandFormat));
            }

            // Indices that no branch writes, such as 9 and 11, stay zero in every format.
            var configurationBytes = new byte[configurationBytesLength];
            configurationBytes[0] = 0x00; // Area Test Every 5 Minutes
            // Each flag byte is 1 if any requested event has the matching PanelEvent and 0
            // otherwise; duplicates in the list change nothing.
            configurationBytes[1] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.AreaAndPointStateChanges) ? 1 : 0); // Area Bypass
            configurationBytes[2] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.EventLogEntries) ? 1 : 0); // Area Restoral State Change
            configurationBytes[3] = 0x01; // Now always true: Area Arming State Change
            configurationBytes[4] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.AreaAndPointStateChanges) ? 1 : 0); // Area Disarming State Change
            configurationBytes[5] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.AreaAndPointStateChanges) ? 1 : 0); // Area Alarm State Change
            configurationBytes[6] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.OutputStateChanges) ? 1 : 0); // Output State Change
            configurationBytes[7] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.AreaAndPointStateChanges) ? 1 : 0); // Point Restoral State Change
            configurationBytes[8] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.DoorStateChanges) ? 1 : 0); // Door State Change

            // Later formats only add or override bytes, so format 5 runs all four blocks and
            // writes indices 10, 12, 13 and 14.
            if (commandFormat >= 2)
            {
                configurationBytes[10] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.PanelStateChanges) ? 1 : 0); // System Event
            }

            if (commandFormat >= 3)
            {
                // From format 3 on this overwrites the byte set above from
                // AreaAndPointStateChanges, so index 7 is always 0 there.
                configurationBytes[7] = 0x00; // Automatically report either Point Bypass or Restoral
                configurationBytes[12] = (byte)(requestedEvents.Any(x => x.PanelEvent == PanelEvents.AreaAndPointStateChanges) ? 1 : 0); // Point Bypass State Change
            }

            if (commandFormat >= 4)
            {
                configurationBytes[13] = 0x00; // Never Report Indication of Points Bypass or Restoral States
            }

            if (commandFormat >= 5)
            {
                configurationBytes[14] = 0x00; // Never Report Point Analog State
            }

            // The int format is cast to a byte; the switch has already limited it to 1 through 5.
            return MakeSetSubscriptionCommand(configurationBytes, (byte)commandFormat);
        }
        
        public ICommand MakeSetSubscriptionCommand(byte[] configurationBytes, byte commandFormat)
        {
            // Arrays longer than 15 bytes are cut to their first 13, which is then one of the
            // accepted sizes.
            if(configurationBytes.Length > 15) configurationBytes = configurationBytes.Take(13).ToArray();

            // Only the five sizes produced by the formats above pass; the size is not checked
            // against commandFormat.
            if (configurationBytes.Length != 10 && configurationBytes.Length != 12 
                && configurationBytes.Length != 13 && configurationBytes.Length != 14 
                && configurationBytes.Length != 15)
            {
                throw new ArgumentException(string.Format("<{0}> Received {1} bytes; must Be 10, 12, 13, 14 or 15 bytes",_sessionId, configurationBytes.Length),"configurationBytes");
            }

            var command = new Command("SetSubscriptions", CommandTypes.Standard, _sessionId)
            {
                TransactionId = "SetSubs",
                CommandBytes = new byte[configurationBytes.Length + 4]
            };

            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            // Frame: type, length, 0x5F, format, then the configuration bytes. A 13-byte format-3
            // array gives a 17-byte frame with length byte 15.
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x5F;
            command.CommandBytes[3] = commandFormat;
            configurationBytes.CopyTo(command.CommandBytes, 4);

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _05DC_SetSubscriptions

        #region _05DB_RequestFormat6Subscriptions
        /// <summary>
        /// Requests the panel's current subscriptions for the given format; the format int is cast
        /// to a single byte.
        /// </summary>
        public ICommand MakeRequestSubscriptionsCommand(int commandFormat)
        {
            Log.Info(string.Format("RequestSubscriptions command format = {0}", commandFormat));
            var command = new Command("RequestSubscriptions", CommandTypes.Standard, _sessionId)
            {
                TransactionId = "ReqSubs",
                CommandBytes = new byte[] { 0x01, 0x02, 0xC6, (byte)commandFormat }
            };

            // The reply data is passed through raw as SubscriptionBytes without checking
            // ActionResult, so a failed reply yields whatever ReplyData holds.
            command.DecodeReply += () => Task.FromResult<object>(new SubscriptionsReply(command)
            {
                SubscriptionBytes = command.ReplyData
            });

            return command;
        }
        #endregion _05DB_RequestFormat6Subscriptions

        #region _0523_Memory
        /// <summary>
        /// Requests the first page of alarm memory details for one alarm type; the overload below
        /// continues after a given area and item.
        /// </summary>
        public ICommand MakeAlarmEventDetailCommand(AlarmTypes alarmType)
        {
            var command = new Command("AlarmMemoryDetails", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x02, 0x23, (byte)alarmType }
            };

            command.DecodeReply += () =>
            {
                var alarmMemoryDetailGroup = new AlarmMemoryDetailGroup();
                if (command.ActionResult == ActionResults.Success)
                {
                    // Each detail is a five-byte record: area number big-endian, item type, item
                    // number big-endian; trailing bytes that make no full record are ignored.
                    var itemCount = command.ReplyData.Length / 5;
                    // More than ten records sets AdditionalItems and only the first ten are
                    // decoded: a 60-byte reply has 12 records, so AdditionalItems is true and 10
                    // details are returned.
                    alarmMemoryDetailGroup.AdditionalItems = itemCount > 10;
                    itemCount = Math.Min(itemCount, 10);

                    for (int i = 0; i < itemCount; ++i)
                    {
                        alarmMemoryDetailGroup.AlarmMemoryDetails.Add(new AlarmMemoryDetail
                        {
                            AreaNumber = command.ReplyData.Skip(i * 5).First() * 256 + command.ReplyData.Skip(i * 5 + 1).First(),
                            ItemType = (AlarmEventDetailTypes)command.ReplyData[i * 5 + 2],
                            ItemNumber = command.ReplyData.Skip(i * 5 + 3).First() * 256 + command.ReplyData.Skip(i * 5 + 4).First(),
                        });
                    }
                }

                return Task.FromResult<object>(alarmMemoryDetailGroup);
            };

            return command;
        }

        /// <summary>
        /// The last area and item already seen are sent as two big-endian pairs so the panel can
        /// continue the list; area 300 is sent as 1, 44.
        /// </summary>
        public ICommand MakeAlarmEventDetailCommand(AlarmTypes alarmType, int lastAreaNumber, int lastItemNumber)
        {
            var command = new Command(string.Format("AlarmMemoryDetails (start after area {0}, item {1}",lastAreaNumber, lastItemNumber), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[]
                {
                    0x01, 0x06, 0x23, (byte)alarmType, (byte)(lastAreaNumber / 256), (byte)(lastAreaNumber % 256), (byte)(lastItemNumber / 256), (byte)(lastItemNumber % 256)
                }
            };

            command.DecodeReply += () =>
            {
                var alarmMemoryDetailGroup = new AlarmMemoryDetailGroup();
                // Decoding matches the first overload, record size and ten-item cap included, with
                // extra logging of each record's bytes.
                if (command.ActionResult == ActionResults.Success)
                {
                    var itemCount = command.ReplyData.Length / 5;
                    alarmMemoryDetailGroup.AdditionalItems = itemCount > 10;
                    itemCount = Math.Min(itemCount, 10);
                    Log.Info(string.Format("<{0}> MakeAlarmEventDetailCommand: ItemCount: {1}, more: {2}", _sessionId, itemCount, alarmMemoryDetailGroup.AdditionalItems));

                    for (int i = 0; i < itemCount; ++i)
                    {
                        Log.Info(string.Format("<{0}> Area# MSB skip={1}, value={2}; Area# LSB skip={3}, value={4}",
                            _sessionId, i * 5, command.ReplyData.Skip(i * 5).First(), i * 5 + 1, command.ReplyData.Skip(i * 5 + 1).First()));

                        Log.Info(string.Format("<{0}> Item# MSB skip={1}, value={2}; Item# LSB skip={3}, value={4}",
                            _sessionId, i * 5, command.ReplyData.Skip(i * 5 + 3).First(),i * 5 + 4, command.ReplyData.Skip(i * 5 + 4).First()));

                        alarmMemoryDetailGroup.AlarmMemoryDetails.Add(new AlarmMemoryDetail
                        {
                            AreaNumber = command.ReplyData.Skip(i * 5).First() * 256 + command.ReplyData.Skip(i * 5 + 1).First(),
                            ItemType = (AlarmEventDetailTypes)command.ReplyData[i * 5 + 2],
                            ItemNumber = command.ReplyData.Skip(i * 5 + 3).First() * 256 + command.ReplyData.Skip(i * 5 + 4).First(),
                        });
                    }
                }

                return Task.FromResult<object>(alarmMemoryDetailGroup);
            };

            return command;
        }
        #endregion _0523_Memory

        #region _0524_ConfiguredAreas
        /// <summary>
        /// The reply is a bitmap of configured areas; the same decoding is repeated for cameras,
        /// doors, outputs and points, each with its own command byte.
        /// </summary>
        public ICommand MakeConfiguredAreasCommand()
        {
            var command = new Command("ConfiguredAreas", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x24 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new ConfiguredItemsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        // Both the bit array and the list of set positions are kept; the 1 passed
                        // to PositiveIndexes is where configured users pass 0.
                        reply.ConfiguredItemsBitArray = command.ReplyData.ToReverseBitArray();
                        reply.ConfiguredItems = reply.ConfiguredItemsBitArray.PositiveIndexes(1);
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0524_ConfiguredAreas

        #region _0529_AreaCRCs
        /// <summary>
        /// The two zero bytes, language and 0x03 follow the command byte, making length byte 5;
        /// output and point CRC requests use the same layout with their own command bytes.
        /// </summary>
        public ICommand MakeAreaCrcsCommand(Languages language)
        {
            var command = new Command("Area CRCs", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x05, 0x29, 0x00, 0x00, (byte)language, 0x03 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new TextCrcsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        // The first two reply bytes are a big-endian granularity; every two bytes
                        // after them form one big-endian CRC.
                        reply.Granularity = command.ReplyData[0] * 256 + command.ReplyData[1];
                        var crcs = command.ReplyData.Skip(2).ToArray();
                        // The bytes after the granularity are read in pairs. Reply 00 10 AB CD 12
                        // 34 gives granularity 16 and CRCs 43981 and 4660.
                        for (int i = 0; i < crcs.Length; i += 2)
                        {
                            reply.CRCs.Add(crcs[i] * 256 + crcs[i + 1]);
                        }
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0529_AreaCRCs

        #region _0529_AreaText
        /// <summary>
        /// The area number goes out as two big-endian bytes followed by the language byte; area 300
        /// is sent as 1, 44.
        /// </summary>
        public ICommand MakeAreaTextCommand(int areaNumber, Languages language)
        {
            var command = new Command(string.Format("Area {0} Text, {1} language", areaNumber, language), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x04, 0x29, (byte)(areaNumber / 256), (byte)(areaNumber % 256), (byte)language, }
            };

            command.DecodeReply += () =>
                {
                    // Type, number and language are set before the result check, so a failed reply
                    // still says which area was asked for.
                    var entityTextReply = new EntityTextReply(command)
                    {
                        EntityTextType = EntityTextTypes.Area, 
                        Number = areaNumber,
                        Language = language,
                    };

                    if (command.ActionResult == ActionResults.Success)
                    {
                        // The whole reply is decoded as UTF-8, and trailing NUL padding is
                        // removed.
                        entityTextReply.PanelText = Encoding.UTF8.GetString(command.ReplyData, 0, command.ReplyData.Length).TrimEnd('\0');
                    }

                    return Task.FromResult<object>(entityTextReply);
                };

            return command;
        }
        #endregion _0529_AreaText

        #region _0526_AreaState
        /// <summary>
        /// With Features.ReportsAlarms an extra 0x01 follows the command byte, and each area reply
        /// record grows from three to five bytes.
        /// </summary>
        public ICommand MakeAreaStatesCommand(List<int> areaNumbers)
        {
            // For areas 1 and 300 with alarms reported, the frame is 8 bytes: type, length 6,
            // 0x26, 0x01, then 0,1 and 1,44.
            var command = new Command("Area " + string.Join(",", areaNumbers) + " states", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = Features.ReportsAlarms ? new byte[areaNumbers.Count * 2 + 4] : new byte[areaNumbers.Count * 2 + 3]
            };

            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[ndx++] = 0x26;
            if (Features.ReportsAlarms) command.CommandBytes[ndx++] = 0x01;
            foreach (var areaNumber in areaNumbers)
            {
                command.CommandBytes[ndx++] = (byte)(areaNumber / 256);
                command.CommandBytes[ndx++] = (byte)(areaNumber % 256);
            }

            command.DecodeReply += () =>
                                       {
                                           var areaStates = new List<PanelAreaState>();
                                           // Unlike most decoders here, a result other than
                                           // Success throws instead of returning an empty
                                           // list.
                                           if (command.ActionResult != ActionResults.Success) throw new SdKException(string.Format("<{0}> {1}: Null ActionResult", _sessionId, command.CommandDescription));

                                           // Features.ReportsAlarms is read again here, so it must
                                           // still be the value used when the frame was built or
                                           // the record size will not match the reply.
                                           if (Features.ReportsAlarms)
                                           {
                                               // Five-byte record: area number big-endian, arming
                                               // state, then two alarm bytes; leftover bytes that
                                               // make no full record are dropped.
                                               var areaCount = command.ReplyData.Length / 5;
                                               for (var i = 0; i < areaCount; i++)
                                               {
                                                   var areaState = new PanelAreaState(command.ReplyData[i * 5] * 256 + command.ReplyData[i * 5 + 1],
                                                                                      (AreaArmingStates)command.ReplyData[i * 5 + 2]);
                                                   var alarmBytes = command.ReplyData.Skip((i * 5 + 3)).Take(2).ToArray();
                                                   // The raw 16-bit mask is kept beside the decoded
                                                   // list; two bits of the first byte and all eight of
                                                   // the second map to alarm types.
                                                   areaState.AlarmMask = (ushort)(alarmBytes[0] * 256 + alarmBytes[1]);
                                                   if ((alarmBytes[0] & 0x02) == 0x02) areaState.Alarms.Add(AlarmTypes.FireAlarm);
                                                   if ((alarmBytes[0] & 0x01) == 0x01) areaState.Alarms.Add(AlarmTypes.GasAlarm);
                                                   if ((alarmBytes[1] & 0x80) == 0x80) areaState.Alarms.Add(AlarmTypes.PersonalEmergency);
                                                   if ((alarmBytes[1] & 0x40) == 0x40) areaState.Alarms.Add(AlarmTypes.BurglaryAlarm);
                                                   if ((alarmBytes[1] & 0x20) == 0x20) areaState.Alarms.Add(AlarmTypes.FireSupervisory);
                                                   if ((alarmBytes[1] & 0x10) == 0x10) areaState.Alarms.Add(AlarmTypes.FireTrouble);
                                                   if ((alarmBytes[1] & 0x08) == 0x08) areaState.Alarms.Add(AlarmTypes.GasSupervisory);
                                                   if ((alarmBytes[1] & 0x04) == 0x04) areaState.Alarms.Add(AlarmTypes.GasTrouble);
                                                   if ((alarmBytes[1] & 0x02) == 0x02) areaState.Alarms.Add(AlarmTypes.BurglarySupervisory);
                                                   if ((alarmBytes[1] & 0x01) == 0x01) areaState.Alarms.Add(AlarmTypes.BurglaryTrouble);
                                                   areaStates.Add(areaState);
                                               }
                                           }
                                           else
                                           {
                                               // Without alarm reporting each record is area number
                                               // big-endian plus arming state, three bytes.
                                               var areaCount = command.ReplyData.Length / 3;
                                               for (var i = 0; i < areaCount; i++)
                                               {
                                                   var areaState = new PanelAreaState(command.ReplyData[i * 3] * 256 + command.ReplyData[i * 3 + 1],
                                                                                      (AreaArmingStates)command.ReplyData[i * 3 + 2]);
                                                   areaStates.Add(areaState);
                                               }
                                           }

                                           return Task.FromResult<object>(areaStates);
                                       };

            return command;
        }
        #endregion _0526_AreaState

        #region _0528_AreaNotReady
        public ICommand MakeNotReadyToArmListCommand(BitArray configuredAreas)
        {
            var command = new Command("Areas not ready to arm", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x28 }
            };

            command.DecodeReply = () =>
            {
                // One byte per eight configured-area bits: a 32-bit array gives 4 bytes. The reply
                // is copied in from the start, and any bytes it does not fill stay zero.
                var bytes = new byte[configuredAreas.Length / 8];
                command.ReplyData.CopyTo(bytes, 0);
                Log.Debug(bytes);
                return Task.FromResult<object>(bytes.ToReverseBitArray());
            };

            return command;
        }
        #endregion _0528_AreaNotReady

        #region _0527_AreaCommands
        /// <summary>
        /// Returns a trackable command; the area list is turned into bytes by ToByteArray and
        /// placed after the area command byte.
        /// </summary>
        public ITrackableCommand MakeAreaArmCommand(AreaCommands areaCommand, List<int> areaNumbers)
        {
            var command = new TrackableCommand(
                string.Format("{0} Areas {1}", areaCommand, string.Join(",", areaNumbers)), CommandTypes.Standard, _sessionId);

            var areaBytes = areaNumbers.ToByteArray();
            // Four header bytes (type, length, 0x27, area command) plus the area bytes; the length
            // byte counts from the command byte on.
            command.CommandBytes = new byte[4 + areaBytes.Length];
            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x27;
            command.CommandBytes[3] = (byte)areaCommand;
            areaBytes.CopyTo(command.CommandBytes, 4);

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0527_AreaCommands

        #region _052A_AreaWatchMode
        /// <summary>
        /// Laid out as the area arm frame: 0x01, length, 0x2A, the watch mode state, then the
        /// area bytes.
        /// </summary>
        public ICommand MakeSetWatchModeStateCommand(WatchModeStates watchModeState, List<int> areaNumbers)
        {
            var command = new Command(string.Format("Watch mode {0} Areas {1}", watchModeState, string.Join(",", areaNumbers)), CommandTypes.Standard, _sessionId);

            var areaBytes = areaNumbers.ToByteArray();
            command.CommandBytes = new byte[4 + areaBytes.Length];
            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x2A;
            command.CommandBytes[3] = (byte)watchModeState;
            areaBytes.CopyTo(command.CommandBytes, 4);

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _052A_AreaWatchMode

        #region _0519_SilenceBells
        /// <summary>
        /// Silence, reset-sensor and activate-bell frames share one layout: type, length, command
        /// byte, then two big-endian bytes per area.
        /// </summary>
        public ICommand MakeSilenceBellsCommand(List<int> areaNumberList)
        {
            var command = new Command("Silence Alarms", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[3 + areaNumberList.Count * 2]
            };

            // For areas 1 and 2 the frame is 7 bytes with length byte 5; an empty list gives a
            // 3-byte frame with length 1.
            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[ndx++] = 0x19;
            foreach (var areaNumber in areaNumberList)
            {
                command.CommandBytes[ndx++] = (byte)(areaNumber / 256);
                command.CommandBytes[ndx++] = (byte)(areaNumber % 256);
            }

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0519_SilenceBells

        #region _051B_SendReport
        public ICommand MakeSendReportCommand(DiagnosticReports diagnosticReport)
        {
            var command = new Command(string.Format("SendReport {0}", diagnosticReport), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[4]
            };

            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[ndx++] = 0x1B;
            // Only TestReport sends 0; every other DiagnosticReports value sends 1.
            command.CommandBytes[ndx] = diagnosticReport == DiagnosticReports.TestReport ? (byte)0 : (byte)0x01;

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _051B_SendReport

        #region _0518_ResetSensor
        /// <summary>
        /// Same layout as silence bells with command byte 0x18; the reply carries only the action
        /// result.
        /// </summary>
        public ICommand MakeResetSensorsCommand(List<int> areaNumberList)
        {
            var command = new Command("Reset Sensors in Areas " + string.Join(",", areaNumberList), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[3 + areaNumberList.Count * 2]
            };

            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[ndx++] = 0x18;
            foreach (var areaNumber in areaNumberList)
            {
                command.CommandBytes[ndx++] = (byte)(areaNumber / 256);
                command.CommandBytes[ndx++] = (byte)(areaNumber % 256);
            }

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0518_ResetSensor

        #region _051A_ActivateBells
        /// <summary>
        /// Same layout as silence bells with command byte 0x1A.
        /// </summary>
        public ICommand MakeActivateBellsCommand(List<int> areaNumberList)
        {
            var command = new Command("ActivateBells in Areas " + string.Join(",", areaNumberList), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[3 + areaNumberList.Count * 2]
            };

            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[ndx++] = 0x1A;
            foreach (var areaNumber in areaNumberList)
            {
                command.CommandBytes[ndx++] = (byte)(areaNumber / 256);
                command.CommandBytes[ndx++] = (byte)(areaNumber % 256);
            }

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _051A_ActivateBells

        #region _0556_CameraCRCs
        /// <summary>
        /// Every call throws NotSupportedException; no camera CRC frame is built by this factory.
        /// </summary>
        public ICommand MakeCameraCrcsCommand(Languages language)
        {
            throw new NotSupportedException("<{_sessionId}> Camera CRCs are not supported.");
        }
        #endregion _0556_CameraCRCs

        #region _0556_ConfiguredCameras
        /// <summary>
        /// Camera bitmap request, decoded like configured areas.
        /// </summary>
        public ICommand MakeConfiguredCamerasCommand()
        {
            var command = new Command("ConfiguredCameras", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x56 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new ConfiguredItemsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        reply.ConfiguredItemsBitArray = command.ReplyData.ToReverseBitArray();
                        reply.ConfiguredItems = reply.ConfiguredItemsBitArray.PositiveIndexes(1);
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0556_ConfiguredCameras

        #region _0554_CameraText
        public ICommand MakeCameraTextCommand(int cameraNumber, Languages language)
        {
            // Camera number goes out as one byte, followed by a zero byte.
            var command = new Command(string.Format("Camera {0} Name, {1} language", cameraNumber, language), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x03, 0x54, (byte)cameraNumber, 0x00 }
            };

            command.DecodeReply += () =>
                {
                    var entityTextReply = new EntityTextReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        entityTextReply.PanelText = Encoding.UTF8.GetString(command.ReplyData, 0, command.ReplyData.Length).TrimEnd('\0');
                        // Number is set only on success here, while door, output and point text
                        // set it on every reply.
                        entityTextReply.Number = cameraNumber;
                    }

                    return Task.FromResult<object>(entityTextReply);
                };

            return command;
        }
        #endregion _0554_CameraText

        #region _0555_CameraLiveData
        /// <summary>
        /// The camera number is sent as a single byte after the command byte.
        /// </summary>
        public ICommand MakeCameraLiveDataCommand(int cameraNumber)
        {
            var command = new Command(string.Format("Camera '{0}' Live Data", cameraNumber), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x02, 0x55, (byte)cameraNumber }
            };

            command.DecodeReply += () =>
                {
                    var cameraLiveDataReply = new CameraLiveDataReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        // Fixed layout: control byte at 0, host in bytes 1–128, port big-endian in
                        // 129–130, user name in 131–162, password in 163–194, so a success reply
                        // needs at least 195 bytes.
                        var controlByte = command.ReplyData.First();
                        cameraLiveDataReply.CameraNumber = cameraNumber;
                        cameraLiveDataReply.CameraHostAddress = Encoding.UTF8.GetString(command.ReplyData, 1, 128).TrimEnd('\0');
                        cameraLiveDataReply.Password = Encoding.UTF8.GetString(command.ReplyData, 163, 32).TrimEnd('\0');
                        cameraLiveDataReply.Port = command.ReplyData.ElementAt(129) * 256 + command.ReplyData.ElementAt(130);
                        cameraLiveDataReply.UserName = Encoding.UTF8.GetString(command.ReplyData, 131, 32).TrimEnd('\0');
                        // Only the top two control bits are read: 0x80 sets UseHttps and 0x40
                        // UsePanelIpAddress.
                        cameraLiveDataReply.UseHttps = (controlByte & 0x80) == 0x80;
                        cameraLiveDataReply.UsePanelIpAddress = (controlByte & 0x40) == 0x40;
                    }

                    return Task.FromResult<object>(cameraLiveDataReply);
                };

            return command;
        }
        #endregion _0555_Camera

        #region _0528_DoorCRCs
        /// <summary>
        /// Every call throws NotSupportedException; no door CRC frame is built by this factory.
        /// </summary>
        public ICommand MakeDoorCrcsCommand(Languages language)
        {
            throw new NotSupportedException("<{_sessionId}> Door CRCs are not supported.");
        }
        #endregion _0528_DoorCRCs

        #region _052B_ConfiguredDoors
        /// <summary>
        /// Door bitmap request, decoded like configured areas.
        /// </summary>
        public ICommand MakeConfiguredDoorsCommand()
        {
            var command = new Command("ConfiguredDoors", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x2b }
            };

            command.DecodeReply += () =>
                {
                    var reply = new ConfiguredItemsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        reply.ConfiguredItemsBitArray = command.ReplyData.ToReverseBitArray();
                        reply.ConfiguredItems = reply.ConfiguredItemsBitArray.PositiveIndexes(1);
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _052B_ConfiguredDoors

        #region _052E_DoorText
        public ICommand MakeDoorTextCommand(int doorNumber, Languages language)
        {
            // Door number goes out as one byte followed by a zero byte, as for camera text.
            var command = new Command(string.Format("Door {0} Text, {1} language", doorNumber, language), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x03, 0x2E, (byte)doorNumber, 0x00 }
            };

            command.DecodeReply += () =>
                {
                    var entityTextReply = new EntityTextReply(command) { Number = doorNumber };
                    if (command.ActionResult == ActionResults.Success)
                    {
                        entityTextReply.PanelText = Encoding.UTF8.GetString(command.ReplyData, 0, command.ReplyData.Length).TrimEnd('\0');
                    }

                    return Task.FromResult<object>(entityTextReply);
                };

            return command;
        }
        #endregion _052E_DoorText

        #region _052C_DoorState
        /// <summary>
        /// One byte per door after the command byte: doors 1 and 2 make a 5-byte frame with length
        /// byte 3.
        /// </summary>
        public ICommand MakeDoorStatesCommand(List<int> doorNumbers)
        {
            var command = new Command("Door " + string.Join(",", doorNumbers) + " States", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[doorNumbers.Count + 3]
            };

            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x2C;
            // Door numbers are cast to single bytes in list order.
            for (int i = 3; i < command.CommandBytes.Length; i++)
            {
                command.CommandBytes[i] = (byte)doorNumbers[i - 3];
            }

            command.DecodeReply += () =>
                                       {
                                           var doorStates = new List<DoorState>();
                                           // As with area states, a failed result throws instead
                                           // of returning an empty list.
                                           if (command.ActionResult != ActionResults.Success) throw new SdKException(string.Format("<{0}> {1}: Null ActionResult", _sessionId, command.CommandDescription));

                                           var doorCount = command.ReplyData.Length / 2;
                                           for (var i = 0; i < doorCount; i++)
                                           {
                                               var doorNumber = command.ReplyData[i * 2];
                                               var doorMode = command.ReplyData[i * 2 + 1].ToDoorMode();
                                               doorStates.Add(new DoorState(doorNumber, doorMode));
                                           }

                                           return Task.FromResult<object>(doorStates);
                                       };

            return command;
        }
        #endregion _052C_DoorState

        #region _052D_Door
        /// <summary>
        /// Door number and door command are each sent as one byte; the reply carries only the
        /// action result.
        /// </summary>
        public ICommand MakeDoorSendStateCommand(DoorCommands doorCommand, int doorNumber)
        {
            var command = new Command(string.Format("{0} door {1}", doorCommand, doorNumber), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x03, 0x2D, (byte)doorNumber, (byte)doorCommand }
            };

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _052D_Door

        #region _0530_ConfiguredOutputs
        /// <summary>
        /// Output bitmap request, decoded like configured areas; it feeds MakeOutputStatesCommand's
        /// configuredOutputs.
        /// </summary>
        public ICommand MakeConfiguredOutputsCommand()
        {
            var command = new Command("ConfiguredOutputs", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x30 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new ConfiguredItemsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        reply.ConfiguredItemsBitArray = command.ReplyData.ToReverseBitArray();
                        reply.ConfiguredItems = reply.ConfiguredItemsBitArray.PositiveIndexes(1);
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0530_ConfiguredOutputs

        #region _0533_OutputCRCs
        /// <summary>
        /// Same request and decoding as area CRCs, with command byte 0x33.
        /// </summary>
        public ICommand MakeOutputCrcsCommand(Languages language)
        {
            var command = new Command("Output CRCs", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x05, 0x33, 0x00, 0x00, (byte)language, 0x03 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new TextCrcsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        reply.Granularity = command.ReplyData[0] * 256 + command.ReplyData[1];
                        var crcs = command.ReplyData.Skip(2).ToArray();
                        for (int i = 0; i < crcs.Length; i += 2)
                        {
                            reply.CRCs.Add(crcs[i] * 256 + crcs[i + 1]);
                        }
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0533_OutputCRCs

        #region _0533_OutputText
        public ICommand MakeOutputTextCommand(int outputNumber, Languages language)
        {
            // Outputs up to 255 use a one-byte number and length 3; larger ones use a big-endian
            // pair, the language, a trailing zero and length 5, so output 300 sends 0x01, 0x05,
            // 0x33, 1, 44, language, 0x00.
            var command = new Command(string.Format("Output {0} Text, {1} language", outputNumber, language), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = outputNumber <= 255 ? 
                    new byte[] { 0x01, 0x03, 0x33, (byte)outputNumber, (byte)language } : 
                    new byte[] { 0x01, 0x05, 0x33, (byte)(outputNumber / 256), (byte)(outputNumber % 256), (byte)language, 0x00 }
            };

            command.DecodeReply += () =>
                {
                    var entityTextReply = new EntityTextReply(command) { Number = outputNumber };
                    if (command.ActionResult == ActionResults.Success)
                    {
                        entityTextReply.PanelText = Encoding.UTF8.GetString(command.ReplyData, 0, command.ReplyData.Length).TrimEnd('\0');
                    }

                    return Task.FromResult<object>(entityTextReply);
                };

            return command;
        }
        #endregion _0533_OutputText

        #region _0532_OutputState
        public ICommand MakeSetOutputStateCommand(OutputCommands outputCommand, int outputNumber)
        {
            // Outputs up to 255 use one number byte; larger ones use a big-endian pair, making
            // length byte 4. The output command byte always comes last.
            var command = new Command(string.Format("{0} {1}", outputCommand, outputNumber), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = outputNumber <= 255 ? 
                    new byte[] { 0x01, 0x03, 0x32, (byte)outputNumber, (byte)outputCommand } : 
                    new byte[] { 0x01, 0x04, 0x32, (byte)(outputNumber / 256), (byte)(outputNumber % 256), (byte)outputCommand }
            };

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0532_OutputState

        #region _0531_OutputStates
        /// <summary>
        /// The reply is a bitmap of the outputs that are on, output 1 in the top bit of the first
        /// byte; one state is returned for each configured output.
        /// </summary>
        public ICommand MakeOutputStatesCommand(BitArray configuredOutputs)
        {
            var command = new Command("Output states", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x31 }
            };

            command.DecodeReply = () =>
            {
                // The reply is read without checking ActionResult.
                var outputsOn = command.ReplyData.ToReverseBitArray();
                // A configured output beyond the reply bitmap reports off, not an error: with a
                // 2-byte reply, output 20 is past the 16 bits and is off.
                return Task.FromResult<object>(configuredOutputs.PositiveIndexes(1)
                    .Select(number => new OutputState(number, number <= outputsOn.Length && outputsOn[number - 1])).ToList());
            };

            return command;
        }
        #endregion _0531_OutputStates

        #region _0540_ConfiguredUsers
        // Request_ConfiguredUsers
        public ICommand MakeConfiguredPanelUsersCommand()
        {
            // Built as an extended command: after the first byte come 0x00, 0x02, the count of the
            // two bytes that follow, in the same two-byte length form the batch header uses.
            var command = new Command("ConfiguredPanelUsers", CommandTypes.Extended, _sessionId)
            {
                CommandBytes = new byte[] { 0x04, 0x00, 0x02, 0xC8, 0x01 }
            };

            command.DecodeReply += () =>
            {
                var reply = new ConfiguredItemsReply(command);
                if (command.ActionResult == ActionResults.Success)
                {
                    Log.Info($"<{_sessionId}> ReplyBytes: {command.ReplyBytes.ToFormattedString()}; ReplyData: {command.ReplyData.ToFormattedString()}");
                    // Unlike the other bitmap requests, positions are counted from 0 and the bit
                    // array is not kept on the reply.
                    reply.ConfiguredItems = command.ReplyData.ToReverseBitArray().PositiveIndexes(0);
                }

                return Task.FromResult<object>(reply);
            };

            return command;
        }
        #endregion _0540_ConfiguredUsers

        #region _0541_UserNames
        /// <summary>
        /// The starting user number is sent big-endian in an extended frame laid out like the
        /// configured-users request, with length 4.
        /// </summary>
        public ICommand MakeUserNamesCommand(int startingUserNumber)
        {
            var command = new Command("UserNames", CommandTypes.Extended, _sessionId)
            {
                CommandBytes = new byte[] { 0x04, 0x00, 0x04, 0xC9, 0x01, (byte)(startingUserNumber / 256), (byte)(startingUserNumber % 256) }
            };

            command.DecodeReply += () =>
            {
                var userSummaries = new List<UserSummary>();
                if (command.ActionResult == ActionResults.Success)
                {
                    // Reply: a big-endian count, then per user a big-endian number and a
                    // NUL-terminated UTF-8 name.
                    var count = command.ReplyData.First() * 256 + command.ReplyData[1];
                    Log.Info($"<{_sessionId}> User names count = {count}");
                    var i = 0;
                    var ndx = 2;
                    while (i < count)
                    {
                        var summary = new UserSummary {UserNumber = command.ReplyData[ndx] * 256 + command.ReplyData[ndx + 1]};
                        Log.Info($"User Number = {summary.UserNumber}");
                        var nameStart = ndx + 2;
                        var nameLength = 0;
                        // Scans forward to the NUL; a name with no terminator inside the reply
                        // runs off the end of ReplyData.
                        while (command.ReplyData[nameStart + nameLength] != 0x00)
                        {
                            ++nameLength;
                        }

                        Log.Info($"Length of username = {nameLength}");

                        summary.UserName = Encoding.UTF8.GetString(command.ReplyData, nameStart, nameLength);
                        // Step over the number (2), the name and its terminator (1). For user 5
                        // named "Ann" at ndx 2, the next record starts at 2 + 2 + 3 + 1 = 8.
                        ndx = ndx + 2 + nameLength + 1;

                        Log.Info($"<{_sessionId}> User Name = {summary.UserName}");
                        i++;
                        userSummaries.Add(summary);
                        Log.Info($"<{_sessionId}> last reply user in list == null: {userSummaries.Last() == null}");
                    }
                }

                return Task.FromResult<object>(userSummaries);
            };

            return command;
        }
        #endregion _0541_UserNames
        #region _0542_AddPanelUser
        public ICommand MakeAddPanelUserCommand(User user)
        {
            // The authority list must have one entry per area reported in Features; otherwise
            // InvalidDataException is thrown before any bytes are built.
            if (user.AreaAuthorityLevels.Count != Features.NumberOfAreas)
            {
                throw new InvalidDataException(string.Format("<{0}> Should have {1} authority levels. Found {2}",_sessionId, Features.NumberOfAreas, user.AreaAuthorityLevels.Count));
            }

            // 11 fixed bytes, plus one per area, plus the name in its UTF-8 bytes, as it is
            // written.
            var length = 4 + 3 + 1 + 2 + Features.NumberOfAreas + Encoding.UTF8.GetByteCount(user.Name) + 1;
            var command = new Command("AddPanelUser", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[length]
            };

            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(length - 2);
            command.CommandBytes[ndx++] = 0x41;
            command.CommandBytes[ndx++] = (byte)(user.UserNumber / 256);
            command.CommandBytes[ndx++] = (byte)(user.UserNumber % 256);
            // Header order is type, length, 0x41, user number big-endian, user group; the PIN
            // follows at byte 6.
            command.CommandBytes[ndx++] = (byte)user.UserGroup;

            // The PIN takes exactly four bytes; EncodePin pads short PINs with F nibbles and
            // throws on any character that is not a hex digit.
            var pinBytes = EncodePin(user.PinCode);
            foreach (var pinByte in pinBytes)
            {
                command.CommandBytes[ndx++] = pinByte;
            }

            var nameBytes = Encoding.UTF8.GetBytes(user.Name);
            foreach (var nameByte in nameBytes)
            {
                command.CommandBytes[ndx++] = nameByte;
            }
            // The NUL ends the name, so the authority levels start right after it.
            command.CommandBytes[ndx++] = 0x00;

            // Levels are written in ascending area number order regardless of list order; only the
            // count is checked, not that the numbers run 1 to NumberOfAreas.
            foreach (var areaAuthorityLevel in user.AreaAuthorityLevels.OrderBy(x => x.AreaNumber))
            {
                command.CommandBytes[ndx++] = (byte)areaAuthorityLevel.AuthorityLevel;
            }

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));

            return command;
        }
        #endregion _0542_AddPanelUser

        #region _0560_SetUserInfo
        public ICommand MakeSetUserInfoCommand(UserInfo user)
        {
            // RFID takes four bytes; site code three and card data two, joined into five bytes
            // that go out at offsets 13 to 17.
            var rfidBytes = user.Rfid.MakeByteArray(4);
            var siteCodeBytes = user.SiteCode.MakeByteArray(3);
            var cardDataBytes = user.CardData.MakeByteArray(2);
            var sitePlusCard = siteCodeBytes.Concat(cardDataBytes).ToArray();

            // A fixed 19-byte frame, so the length byte is 0x11 = 17; the numbered comments give
            // each byte's offset.
            var command = new Command("SetUserInfo", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new[]
                {
                    (byte) 0x01, // 0
                    (byte) 0x11, // 1
                    (byte) 0x61, // 2
                    (byte) 0x01, // 3
                    (byte) (user.UserNumber/256), // 4
                    (byte) (user.UserNumber%256), // 5
                    (byte) (user.Languages == Languages.Primary ? 0 : 1), // 6
                    (byte) (user.RfidSupervised ? 0x01 : 0x00), // 7
                    rfidBytes[0], // 8
                    rfidBytes[1], // 9
                    rfidBytes[2], // 10
                    rfidBytes[3], // 11
                    (byte) user.IdCardType, // 12
                    sitePlusCard[0], // 13
                    sitePlusCard[1], // 14
                    sitePlusCard[2], // 15
                    sitePlusCard[3], // 16
                    sitePlusCard[4], // 17
                    (byte) (user.UserBasedRemoteAccess ? 1 : 0) // 18
                }
            };

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0560_SetUserInfo

        #region _0543_EditPanelUser
        /// <summary>
        /// Same checks and layout as MakeAddPanelUserCommand, with command byte 0x43 in place of
        /// 0x41.
        /// </summary>
        public ICommand MakeUpdatePanelUserCommand(User user)
        {
            if (user.AreaAuthorityLevels.Count != Features.NumberOfAreas)
            {
                throw new InvalidDataException(string.Format("<{0}> Should have {1} authority levels. Found {2}",_sessionId, Features.NumberOfAreas, user.AreaAuthorityLevels.Count));
            }

            // Same sum as for adding a user: 11 fixed bytes, one per area, plus the UTF-8 name.
            var length = 4 + 3 + 1 + 2 + Features.NumberOfAreas + Encoding.UTF8.GetByteCount(user.Name) + 1;
            var command = new Command("EditPanelUser", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[length]
            };

            var ndx = 0;
            command.CommandBytes[ndx++] = (byte)CommandTypes.Standard;
            command.CommandBytes[ndx++] = (byte)(length - 2);
            command.CommandBytes[ndx++] = 0x43;
            command.CommandBytes[ndx++] = (byte)(user.UserNumber / 256);
            command.CommandBytes[ndx++] = (byte)(user.UserNumber % 256);
            command.CommandBytes[ndx++] = (byte)user.UserGroup;

            var pinBytes = EncodePin(user.PinCode);
            foreach (var pinByte in pinBytes)
            {
                command.CommandBytes[ndx++] = pinByte;
            }

            var nameBytes = Encoding.UTF8.GetBytes(user.Name);
            foreach (var nameByte in nameBytes)
            {
                command.CommandBytes[ndx++] = nameByte;
            }
            command.CommandBytes[ndx++] = 0x00;

            foreach (var areaAuthorityLevel in user.AreaAuthorityLevels.OrderBy(x => x.AreaNumber))
            {
                command.CommandBytes[ndx++] = (byte)areaAuthorityLevel.AuthorityLevel;
            }

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));

            return command;
        }
        #endregion _0543_EditPanelUser

        #region _0542_DeletePanelUser
        /// <summary>
        /// Only the user number from the operation is sent, big-endian after the command byte.
        /// </summary>
        public ICommand MakeDeletePanelUserCommand(DeletePanelUserOperation deletePanelUserOperation)
        {
            var command = new Command("DeletePanelUser", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x03, 0x42, (byte)(deletePanelUserOperation.UserNumber / 256), (byte)(deletePanelUserOperation.UserNumber % 256) }
            };

            command.DecodeReply += () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _0542_DeletePanelUser

        #region _0540_RequestUserConfiguration
        public ICommand MakeRequestUserCommand(int userNumber)
        {
            // User number goes out big-endian; user 300 is sent as 1, 44.
            var command = new Command("RequestUser", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new[] { (byte)0x01, // 0
                                                               (byte)0x03, // 1
                                                               (byte)0x40, // 2
                                                               (byte)(userNumber / 256),  // 3
                                                               (byte)(userNumber % 256),  // 4
                    }
            };

            command.DecodeReply += () =>
            {
                Log.Info($"MakeUserRequestCommand.DecodeReply: Features is null: {Features == null}");

                try
                {
                    // Reply bytes 0 and 1 are not read; byte 2 is the group and bytes 3–6 the
                    // packed PIN. The placeholder name is replaced once the real name is read.
                    var user = new User
                    {
                        UserNumber = userNumber,
                        UserGroup = command.ReplyData[2],
                        PinCode = DecodePin(command.ReplyData.Skip(3).Take(4)),
                        Name = "User " + userNumber,
                    };
                    Log.Info("Reply created");
                    // The name starts at byte 7 and runs to the first NUL; i ends on that NUL.
                    var i = 7;
                    while (command.ReplyData[i] != 0)
                    {
                        ++i;
                    }

                    user.Name = Encoding.UTF8.GetString(command.ReplyData, 7, i - 7);
                    Log.Info("User naem: " + user.Name);
                    // Area j's level is the byte j places after the NUL: a name "Ann" in bytes 7–9
                    // puts the NUL at 10 and area 1 at 11.
                    for (var j = 1; j <= Features.NumberOfAreas; j++)
                    {
                        user.AreaAuthorityLevels.Add(new AreaAuthorityLevel { AreaNumber = j, AuthorityLevel = command.ReplyData[i + j] });
                    }

                    Log.Info("MakeUserRequestCommand.DecodeReply.Reply");
                    return Task.FromResult<object>(user);
                }
                catch (Exception exception)
                {
                    Log.Error("Decode Request User Command", exception);
                    // The exception is logged and then rethrown unchanged, so callers still see
                    // the original type.
                    throw;
                }
            };

            return command;
        }

        /// <summary>
        /// Reads the high nibble then the low nibble of each byte as one decimal digit, stopping at
        /// the first nibble of 15. Bytes 12 34 FF FF give "1234"; 12 3F give "123".
        /// </summary>
        public string DecodePin(IEnumerable<byte> pinBytes)
        {
            var pin = "";
            foreach (var pinByte in pinBytes)
            {
                var nibble1 = (byte)(pinByte >> 4);
                if (nibble1 == 15) break;
                pin += nibble1;
                // Shifting left then right inside a byte clears the high nibble, leaving only the
                // low four bits.
                var nibble2 = (byte)((byte)(pinByte << 4) >> 4);
                if (nibble2 == 15) break;
                pin += nibble2;
            }

            return pin;
        }

        /// <summary>
        /// Inverse of DecodePin: "1234" becomes "1234FFFF" and then 12 34 FF FF. Only the first
        /// eight characters are used, and each must be a hex digit or CharToNibble throws.
        /// </summary>
        private static byte[] EncodePin(string value)
        {
            // Padding with 'F' makes the unused nibbles 15, which DecodePin treats as the end of
            // the PIN.
            value = value.PadRight(8, 'F');
            var bytes = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
            var charIndex = 0;
            // Always produces exactly four bytes, two characters per byte, high nibble first.
            for (var i = 0; i < bytes.Length; ++i)
            {
                var n1 = CharToNibble(value[charIndex++]) << 4;
                var n2 = CharToNibble(value[charIndex++]);
                bytes[i] = (byte)(n1 + n2);
            }

            return bytes;
        }
        #endregion _0540_RequestUserConfiguration

        #region _0560_RequestUserInfo
        public ICommand MakeRequestUserInfoCommand(int userNumber)
        {
            var command = new Command("RequestUserInfo", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[]
                {
                    0x01, 0x04, 0x60,
                    0x01,
                    (byte) (userNumber/256),
                    (byte) (userNumber%256)
                }
            };

            command.DecodeReply += () =>
                {
                    // A failed request yields a null result instead of a UserInfo.
                    if (command.ActionResult != ActionResults.Success)
                    {
                        return Task.FromResult<object>(null);
                    }

                    // Reply bytes 0 and 1 are not read; RFID is bytes 4–7, card type byte 8, site
                    // code 9–11, card data 12–13, remote-access flag byte 14.
                    var rfidBytes = command.ReplyData.Skip(4).Take(4).ToArray();
                    var siteCodeBytes = new byte[] { 0, 0, 0, 0 };
                    // The three site-code bytes fill the low end of a four-byte big-endian buffer:
                    // 01 02 03 becomes 00 01 02 03, which is 66051.
                    command.ReplyData.Skip(9).Take(3).ToArray().CopyTo(siteCodeBytes, 1);
                    var cardNumberBytes = new byte[] { 0, 0, 0, 0 };
                    // The two card bytes go to the last two positions: 01 2C becomes 00 00 01 2C,
                    // which is 300.
                    command.ReplyData.Skip(12).Take(2).ToArray().CopyTo(cardNumberBytes, 2);

                    // The buffers hold big-endian values; on little-endian hosts they are reversed
                    // so BitConverter reads the same numbers.
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(rfidBytes);
                        Array.Reverse(siteCodeBytes);
                        Array.Reverse(cardNumberBytes);
                    }

                    return Task.FromResult<object>(new UserInfo
                    {
                        Languages = (Languages)command.ReplyData[2],
                        RfidSupervised = command.ReplyData[3] == 0x01,
                        Rfid = BitConverter.ToUInt32(rfidBytes, 0),
                        IdCardType = (IdCardTypes)command.ReplyData[8],
                        SiteCode = BitConverter.ToUInt32(siteCodeBytes, 0),
                        CardData = BitConverter.ToUInt32(cardNumberBytes, 0),
                        UserBasedRemoteAccess = command.ReplyData[14] == 0x01,
                        UserNumber = userNumber
                    });
                };

            return command;
        }
        #endregion _0560_RequestUserInfo

        #region _0544_RequestAuthorityLevelMap
        /// <summary>
        /// The level number is sent as a single byte after the command byte.
        /// </summary>
        public ICommand MakeRequestAuthorityLevelMapCommand(int authorityLevel)
        {
            var command = new Command(string.Format("RequestAuthorityLevelMap for Level {0}", authorityLevel), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x02, 0x44, (byte)authorityLevel }
            };

            command.DecodeReply += () =>
                {
                    var reply = new AuthorityLevelReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        Log.Info($"<{_sessionId}> ReplyBytes: {command.ReplyBytes.ToFormattedString()}; ReplyData: {command.ReplyData.ToFormattedString()}");
                        try
                        {
                            // Ten permission bytes are mapped bit by bit using IsBitOn positions 1
                            // to 8; a reply shorter than ten bytes throws
                            // IndexOutOfRangeException, which the first catch converts.
                            reply.AuthorityLevel = new AuthorityLevel
                            {
                                LevelNumber = authorityLevel,
                                Name = string.Format("Level {0}", authorityLevel),
                                
                                PasscodeArmAllAreas = command.ReplyData[0].IsBitOn(1),
                                ForceArm = command.ReplyData[0].IsBitOn(2),
                                PasscodeDisarmAllAreas = command.ReplyData[0].IsBitOn(3),
                                GoToArea = command.ReplyData[0].IsBitOn(5),
                                DisarmArea = command.ReplyData[0].IsBitOn(6),
                                KeyfobDisarmPerimeterPartial = command.ReplyData[0].IsBitOn(7),
                                AllOnInstant = command.ReplyData[0].IsBitOn(8),

                                AllOnDelay = command.ReplyData[1].IsBitOn(1),
                                PartOnInstant = command.ReplyData[1].IsBitOn(2),
                                PartOnDelay = command.ReplyData[1].IsBitOn(3),
                                WatchMode = command.ReplyData[1].IsBitOn(4),
                                FirmwareUpdate = command.ReplyData[1].IsBitOn(5),
                                ViewPointStatus = command.ReplyData[1].IsBitOn(6),
                                ViewEventMemory = command.ReplyData[1].IsBitOn(7),
                                ViewAreaStatus = command.ReplyData[1].IsBitOn(8),

                                KeyfobArm = command.ReplyData[2].IsBitOn(1),
                                BypassAPoint = command.ReplyData[2].IsBitOn(2),
                                UnbypassAPoint = command.ReplyData[2].IsBitOn(3),
                                SilenceBell = command.ReplyData[2].IsBitOn(4),
                                ResetSensors = command.ReplyData[2].IsBitOn(5),
                                ChangeOutputs = command.ReplyData[2].IsBitOn(6),
                                SilenceFunctions = command.ReplyData[2].IsBitOn(7),
                                IntrusionWalkTest = command.ReplyData[2].IsBitOn(8),

                                BellTest = command.ReplyData[3].IsBitOn(1),
                                SendReport = command.ReplyData[3].IsBitOn(2),
                                ChangeKeypadDisplay = command.ReplyData[3].IsBitOn(4),
                                ChangeDateandTime = command.ReplyData[3].IsBitOn(5),
                                ChangePasscodes = command.ReplyData[3].IsBitOn(6),
                                AddUser = command.ReplyData[3].IsBitOn(7),
                                DeleteUser = command.ReplyData[3].IsBitOn(8),

                                ChangeSkeds = command.ReplyData[4].IsBitOn(1),
                                ExtendClose = command.ReplyData[4].IsBitOn(3),
                                ManualFire = command.ReplyData[4].IsBitOn(4),
                                ManualPanic = command.ReplyData[4].IsBitOn(5),
                                RemoteProgram = command.ReplyData[4].IsBitOn(6),
                                DisplayRevisions = command.ReplyData[4].IsBitOn(8),

                                KeypadProgramming = command.ReplyData[5].IsBitOn(1),
                                ViewEventLog = command.ReplyData[5].IsBitOn(2),
                                FireWalkTest = command.ReplyData[5].IsBitOn(4),
                                InvisibleWalkTest = command.ReplyData[5].IsBitOn(5),
                                ServiceWalkTest = command.ReplyData[5].IsBitOn(6),
                                SendAreaOpeningClosings = command.ReplyData[5].IsBitOn(7),
                                SendPerimeterOpenClose = command.ReplyData[5].IsBitOn(8),

                                SendRestrictedOpen = command.ReplyData[6].IsBitOn(1),
                                SendRestrictedClose = command.ReplyData[6].IsBitOn(2),
                                SendDuress = command.ReplyData[6].IsBitOn(3),

                                CustomFunction1 = command.ReplyData[6].IsBitOn(4),
                                CustomFunction2 = command.ReplyData[6].IsBitOn(5),
                                CustomFunction3 = command.ReplyData[6].IsBitOn(6),
                                CustomFunction4 = command.ReplyData[6].IsBitOn(7),
                                CustomFunction5 = command.ReplyData[6].IsBitOn(8),

                                CustomFunction6 = command.ReplyData[7].IsBitOn(1),
                                CustomFunction7 = command.ReplyData[7].IsBitOn(2),
                                CustomFunction8 = command.ReplyData[7].IsBitOn(3),
                                CustomFunction9 = command.ReplyData[7].IsBitOn(4),
                                CustomFunction10 = command.ReplyData[7].IsBitOn(5),
                                CustomFunction11 = command.ReplyData[7].IsBitOn(6),
                                CustomFunction12 = command.ReplyData[7].IsBitOn(7),
                                CustomFunction13 = command.ReplyData[7].IsBitOn(8),

                                CustomFunction14 = command.ReplyData[8].IsBitOn(1),
                                CustomFunction15 = command.ReplyData[8].IsBitOn(2),
                                CustomFunction16 = command.ReplyData[8].IsBitOn(3),
                                CycleDoor = command.ReplyData[8].IsBitOn(4),
                                UnlockDoor = command.ReplyData[8].IsBitOn(5),
                                SecureDoor = command.ReplyData[8].IsBitOn(6),
                                Unused = command.ReplyData[8].IsBitOn(7),
                                GrantAccessWhileAllOn = command.ReplyData[8].IsBitOn(8),

                                GrantAccessWhilePartOn = command.ReplyData[9].IsBitOn(1),
                                GrantAccessWhileDisarmed = command.ReplyData[9].IsBitOn(2),
                                DisarmAreaWithtoken = command.ReplyData[9].IsBitOn(3),
                                DisarmOnlyTheinterior = command.ReplyData[9].IsBitOn(4),
                                RunCustomFunctionArmed = command.ReplyData[9].IsBitOn(5),
                                RunCustomFunctionDisarmed = command.ReplyData[9].IsBitOn(6),
                                DoorControll = command.ReplyData[9].IsBitOn(7),
                                ServiceMenu = command.ReplyData[9].IsBitOn(8),
                            };
                            // The eleventh byte is optional; it is read only when the panel sends
                            // it, and those five flags otherwise keep their defaults.
                            if(command.ReplyData.Length > 10)
                            {
                                reply.AuthorityLevel.Stay1Arm = command.ReplyData[10].IsBitOn(1);
                                reply.AuthorityLevel.Stay2Arm = command.ReplyData[10].IsBitOn(2);
                                reply.AuthorityLevel.AwayArm = command.ReplyData[10].IsBitOn(3);
                                reply.AuthorityLevel.Isolate = command.ReplyData[10].IsBitOn(4);
                                reply.AuthorityLevel.Unisolate = command.ReplyData[10].IsBitOn(5);
                            }
                        }
                        catch (IndexOutOfRangeException exception)
                        {
                            Log.Error(
                                $"<{_sessionId}> MakeRequestAuthorityLevelMapCommand.DecodeResult; Level ='{authorityLevel}'; ReplyBytes: {command.ReplyBytes.ToFormattedString()}", exception);
                            // An index error becomes an OperationFailedException with
                            // UnacceptableCommand; exceptions thrown in a catch block are not
                            // caught by the sibling catch below, so this one reaches the caller as
                            // is.
                            throw new OperationFailedException(ActionResults.UnacceptableCommand, 
                                $"<{_sessionId}> MakeRequestAuthorityLevelMapCommand.DecodeResult; Level ='{authorityLevel}'; ReplyBytes: {command.ReplyBytes.ToFormattedString()}", exception);
                        }
                        catch (Exception exception)
                        {
                            // Any other decoding error is wrapped in SdKException carrying the raw
                            // reply bytes.
                            throw new SdKException(
                                $"<{_sessionId}> MakeRequestAuthorityLevelMapCommand.DecodeResult; Level ='{authorityLevel}'; ReplyBytes: {command.ReplyBytes.ToFormattedString()}", exception);
                        }
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0544_RequestAuthorityLevelMap

        #region _0535_PointConfigured
        /// <summary>
        /// Point bitmap request, decoded like configured areas; it is the last builder in the batch
        /// list.
        /// </summary>
        public ICommand MakeConfiguredPointsCommand()
        {
            var command = new Command("ConfiguredPoints", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x35 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new ConfiguredItemsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        reply.ConfiguredItemsBitArray = command.ReplyData.ToReverseBitArray();
                        reply.ConfiguredItems = reply.ConfiguredItemsBitArray.PositiveIndexes(1);
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _0535_PointConfigured

        #region _053C_Point
        /// <summary>
        /// Same request and decoding as area CRCs, with command byte 0x3C.
        /// </summary>
        public ICommand MakePointCrcsCommand(Languages language)
        {
            var command = new Command("Point CRCs", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x05, 0x3C, 0x00, 0x00, (byte)language, 0x03 }
            };

            command.DecodeReply += () =>
                {
                    var reply = new TextCrcsReply(command);
                    if (command.ActionResult == ActionResults.Success)
                    {
                        reply.Granularity = command.ReplyData[0] * 256 + command.ReplyData[1];
                        var crcs = command.ReplyData.Skip(2).ToArray();
                        for (int i = 0; i < crcs.Length; i += 2)
                        {
                            reply.CRCs.Add(crcs[i] * 256 + crcs[i + 1]);
                        }
                    }

                    return Task.FromResult<object>(reply);
                };

            return command;
        }
        #endregion _053C_Point

        #region _053C_PointText
        public ICommand MakePointTextCommand(int pointNumber, Languages language)
        {
            // Point number goes out big-endian followed by the language byte, as for area text.
            var command = new Command(string.Format("Point {0} Text. {1} language", pointNumber, language), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x04, 0x3C, (byte)(pointNumber / 256), (byte)(pointNumber % 256), (byte)language }
            };

            command.DecodeReply += () =>
                {
                    var entityTextReply = new EntityTextReply(command) { Number = pointNumber };
                    if (command.ActionResult == ActionResults.Success)
                    {
                        entityTextReply.PanelText = Encoding.UTF8.GetString(command.ReplyData, 0, command.ReplyData.Length).TrimEnd('\0');
                    }

                    return Task.FromResult<object>(entityTextReply);
                };

            return command;
        }
        #endregion _053C_PointText

        #region _0536_PointsInAreas
        public ICommand MakePointsInAreaCommand(int areaNumber, List<int> configuredPointNumbers)
        {
            // Area number goes out big-endian; configuredPointNumbers is used only to filter the
            // reply.
            var command = new Command(string.Format("Points in area {0}",areaNumber), CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x03, 0x36, (byte)(areaNumber / 256), (byte)(areaNumber % 256) }
            };

            command.DecodeReply += () =>
                                       {
                                           var reply = new PointsInAreasReply(command);
                                           if (command.ActionResult == ActionResults.Success)
                                           {
                                               var pointsInArea = new List<AreaForPoint>();
                                               // Each reply byte covers eight points with the top
                                               // bit first: byte i bit 0x80 is point i*8+1. Byte 0
                                               // = 0xA0 gives points 1 and 3; byte 1 = 0x01 gives
                                               // point 16.
                                               for (var i = 0; i < command.ReplyData.Length; i++)
                                               {
                                                   if ((command.ReplyData[i] & 0x80) == 0x80)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 1 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x40) == 0x40)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 2 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x20) == 0x20)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 3 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x10) == 0x10)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 4 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x08) == 0x08)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 5 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x04) == 0x04)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 6 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x02) == 0x02)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 7 });
                                                   }

                                                   if ((command.ReplyData[i] & 0x01) == 0x01)
                                                   {
                                                       pointsInArea.Add(new AreaForPoint { AreaNumber = areaNumber, PointNumber = i * 8 + 8 });
                                                   }
                                               }

                                               // Points whose bit is set but are not in the
                                               // configured list are dropped; the result keeps
                                               // bitmap order.
                                               reply.PointAreaList.AddRange(pointsInArea.Where(x => configuredPointNumbers.Contains(x.PointNumber)));
                                           }

                                           return Task.FromResult<object>(reply);
                                       };

            return command;
        }
        #endregion _0536_PointsInAreas

        #region _0539_PointBypassed
        public ICommand MakeListBypassedPointsCommand()
        {
            var command = new Command("GetBypassedPoints", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] {0x01, 0x01, 0x39}
            };

            command.DecodeReply = () =>
            {
                var newBypassedPoints = new ConcurrentBag<int>();
                // An empty reply yields an empty list.
                if (command.ReplyData.Length != 0)
                {
                    // Range(0, Length - 1) stops one short of the end, so every even start index
                    // has a partner byte; with an odd length the final byte is skipped.
                    Parallel.ForEach(Enumerable.Range(0, command.ReplyData.Length -1).Where(i => i % 2 == 0), 
                        i =>
                        {
                            // Each pair is a big-endian point number: 00 05 01 2C gives points 5
                            // and 300.
                            newBypassedPoints.Add(command.ReplyData[i]*256 + command.ReplyData[i+1]);
                        });
                }

                // ConcurrentBag order depends on thread timing, so the list is sorted ascending
                // before it is returned.
                return Task.FromResult<object>(newBypassedPoints.ToList().OrderBy(x => x).ToList());
            };

            return command;
        }
        #endregion _0539_PointBypassed

        #region _0537_GetFaultedPoints
        public ICommand MakeListFaultedPointsCommand()
        {
            var command = new Command("GetFaultedPoints", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x01, 0x37 }
            };

            // The reply is read as a bitmap with positions counted from 1, without checking
            // ActionResult.
            command.DecodeReply = () => Task.FromResult<object>(command.ReplyData.ToReverseBitArray().PositiveIndexes(1));

            return command;
        }
        #endregion _0537_GetFaultedPoints

        #region _053A: BypassPoints
        public ICommand MakeBypassPointsCommand(List<int> pointNumbers)
        {
            // At 99 points the frame is 201 bytes and the length byte 199, still within one byte;
            // more than 99 throws before any frame is built.
            if (pointNumbers.Count > 99)
            {
                throw new ArgumentOutOfRangeException("pointNumbers", pointNumbers.Count, "Max points that can be bypassed in one command is 99.");
            }

            var command = new Command("Bypass points (" + string.Join<int>(", ",pointNumbers) +")", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[pointNumbers.Count * 2 + 3]
            };

            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            // Two big-endian bytes per point after the command byte: points 5 and 300 give 00 05
            // 01 2C and length byte 5.
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x3A;
            var ndx = 3;
            foreach (var pointNumber in pointNumbers)
            {
                command.CommandBytes[ndx++] = (byte)(pointNumber / 256);
                command.CommandBytes[ndx++] = (byte)(pointNumber % 256);
            }

            command.DecodeReply = () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _053A: BypassPoints

        #region _053B: UnbypassPoints
        /// <summary>
        /// Same limit and layout as bypassing, with command byte 0x3B.
        /// </summary>
        public ICommand MakeUnbypassPointsCommand(List<int> pointNumbers)
        {
            if (pointNumbers.Count > 99)
            {
                throw new ArgumentOutOfRangeException("pointNumbers",pointNumbers.Count,"Max points that can be un-bypassed in one command is 99.");
            }

            var command = new Command("Unbypass points (" + string.Join(",",pointNumbers) + ")", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[pointNumbers.Count * 2 + 3]
            };

            command.CommandBytes[0] = (byte)CommandTypes.Standard;
            command.CommandBytes[1] = (byte)(command.CommandBytes.Length - 2);
            command.CommandBytes[2] = 0x3B;
            var ndx = 3;
            foreach (var pointNumber in pointNumbers)
            {
                command.CommandBytes[ndx++] = (byte)(pointNumber / 256);
                command.CommandBytes[ndx++] = (byte)(pointNumber % 256);
            }

            command.DecodeReply = () => Task.FromResult<object>(new CommandReply(command));
            return command;
        }
        #endregion _053B: UnbypassPoints

        #region _053F: BatchConfigureObjects
        public ICommand MakeBatchConfiguredItemCommand(int startAt = 0)
        {
            var command = new Command($"<{_sessionId}> Batch configured items (start at {startAt})", CommandTypes.Batch, _sessionId);
            // The command count is 5 - startAt, which matches the builder list only when it holds
            // five builders. The length counts the command count byte plus the payload.
            var commandCount = (byte)(5 - startAt);
            // Builders before startAt are skipped; each remaining one adds two bytes, its length
            // byte and command byte.
            var commands = GetBatchCommands(_batchConfigureItemCommands, startAt).ToArray();
            // With startAt 0 the payload is 10 bytes, the length 11, and the header Batch, 0x00,
            // 0x0B, 5; with startAt 2 it is 6 bytes, length 7 and count 3.
            var length = commands.Length + 1;
            command.CommandBytes = new[] { (byte)CommandTypes.Batch, (byte)(length / 256), (byte)(length % 256), commandCount }
            .Concat(commands)
            .ToArray();

            command.DecodeReply += () =>
                                           {
                                               var commandReplies = new List<BitArray>();
                                               // Blocks are split by their one-byte length prefix,
                                               // one per response the command reports.
                                               var replyBlocks = ExtractBatches(command.ReplyData, command.NumberOfResponses);
                                               foreach (var replyBlock in replyBlocks)
                                               {
                                                   // Inside a block, byte 0 is its length and byte 1
                                                   // the response type.
                                                   var type = replyBlock[1];
                                                   if (type == (byte)ResponseTypes.Nak)
                                                   {
                                                       //The panel responded with a problem and did not return a configured items bit array.
                                                       command.ActionResult = (ActionResults) replyBlock[2];
                                                       // A NAK stops decoding, so replies for later items
                                                       // are not returned and the list holds only those
                                                       // before it.
                                                       break;
                                                   }

                                                   // The rest of the block after length and type is the
                                                   // configured-items bitmap, kept in the block's
                                                   // order.
                                                   var data = replyBlock.Skip(2).ToArray();
                                                   commandReplies.Add(data.ToReverseBitArray());
                                               }

                                               return Task.FromResult<object>(commandReplies);
                                           };

            return command;
        }
        #endregion _053F: BatchConfigureObjects

        #region _051F_AreasWithAlarmMemory

        public ICommand MakeAreasWithAlarmMemory(AlarmTypes alarmType)
        {
            var command = new Command($"Areas with Alarm Memory of type {alarmType}", CommandTypes.Standard, _sessionId)
            {
                CommandBytes = new byte[] { 0x01, 0x02, 0x22, (byte)alarmType }
            };

            // The reply data is turned into a list of ints by ToIntList, without checking
            // ActionResult.
            command.DecodeReply += () => Task.FromResult<object>(command.ReplyData.ToIntList());
            return command;
        }
        #endregion _051F_AreasWithAlarmMemory

        #region Batches
        /// <summary>
        /// The commands in the list receive their own ReplyBytes on decoding, so the same instances
        /// must be kept to read their results.
        /// </summary>
        public ICommand MakeBatchCommand(List<ICommand> commandList, string description)
        {
            var command = new Command(description, CommandTypes.Batch, _sessionId)
            {
                //Assemble the command bytes
                CommandBytes = AssembleBatchCommand(commandList)
            };

            // The reply will not have the protocol identifier so we need to put this back in 
            // when splitting up the replies from a successful batch reply.
            var singleCommandProtocolIdentifier = new byte[] { (byte)CommandTypes.Standard };

            command.DecodeReply += () =>
            {
                var reply = new BatchCommandReply(command);

                // A failed batch leaves every inner command without new reply bytes, and the
                // reply's BatchedCommands stays empty.
                if (command.ActionResult == ActionResults.Success)
                {
                    //move past the header 
                    var commandIndex = 5;
                    // Replies are matched to commands by position, so the i-th reply block belongs
                    // to commandList[i].
                    for (int i = 0; i < command.NumberOfResponses; i++)
                    {
                        // Each block's first byte is its length; the block plus that byte is
                        // taken, so length 3 consumes 4 bytes.
                        var responseLength = command.ReplyBytes[commandIndex];
                        commandList[i].ReplyBytes = singleCommandProtocolIdentifier.Concat(command.ReplyBytes.Skip(commandIndex).Take(responseLength + 1)).ToArray();
                        //this sets the action result and reply data property on the command
                        reply.BatchedCommands.Add(commandList[i]);
                        //Move to the next reply block
                        commandIndex += responseLength + 1;
                    }
                }

                return Task.FromResult<object>(reply);
            };

            return command;
        }

        internal byte[] AssembleBatchCommand(List<ICommand> commands)
        {
            // A null or empty list throws before anything is assembled.
            if (commands == null) throw new ArgumentNullException(nameof(commands));
            if(!commands.Any()) throw new ArgumentException($"<{_sessionId}> Must contain at least one command", nameof(commands));

            IEnumerable<byte> bytes = new byte[] { };
            
            // Batch Protocol:
            //  Batch
            //  Length_MSB
            //  Length_LSB
            //  # of Commands
            //  Single Command1
            //  Single Command2
            //  .
            //  .
            //  .
            //  Single CommandN

            // We need to make sure the header contains the correct length.  The length starts with the number of commands and counts the rest of the bytes excluding the batch and length fields.  
            bytes = commands.Aggregate(bytes, (current, command) => current.Concat(command.CommandBytes.Skip(1)));
            // Two inner commands 01 01 24 and 01 02 23 05 give payload 01 24 02 23 05; the length
            // is 5 + 1 = 6 and the header Batch, 0, 6, 2.
            var intermediateLength = bytes.Count() + 1;
            return new byte[] { (byte)CommandTypes.Batch, (byte)(intermediateLength / 256), (byte)(intermediateLength % 256), (byte)commands.Count }.Concat(bytes).ToArray();
        }

        /// <summary>
        /// Exactly four bytes are required; the first two are the major and minor parts and the
        /// last two a little-endian third part.
        /// </summary>
        internal static IxdalinVersion GetVersionFromBytes(IEnumerable<byte> versionBytes)
        {
            var bytes = versionBytes as byte[] ?? versionBytes.ToArray();
            if (bytes.Length != 4)
            {
                throw new ArgumentException("<{_sessionId}> Version should be 4 bytes", "versionBytes");
            }

            // Bytes 2, 1, 0x34, 0x12 give the parts 2, 1 and 0x12 * 256 + 0x34 = 4660.
            return new IxdalinVersion(bytes[0], bytes[1], bytes[3] * 256 + bytes[2]);
        }

        /// <summary>
        /// Splits concatenated length-prefixed blocks, each returned with its length byte: data 2,
        /// A, B, 1, C with count 2 gives [2, A, B] and [1, C].
        /// </summary>
        public static List<byte[]> ExtractBatches(byte[] data, int commandCount)
        {
            var batches = new List<byte[]>();
            var indexAt = 0;
            for (int i = 0; i < commandCount; i++)
            {
                // Each block's length byte gives the number of bytes after it; the next block
                // starts one past them.
                var batchLength = data[indexAt];
                batches.Add(data.Skip(indexAt).Take(batchLength+1).ToArray());
                indexAt += batchLength + 1;
            }

            return batches;
        }
        #endregion Batches

        #region Mode 2 Configuration

        /// <summary>
        /// Invokes each builder after the first startAt, in list order, and chains their byte
        /// sequences.
        /// </summary>
        private static IEnumerable<byte> GetBatchCommands(IEnumerable<Func<IEnumerable<byte>>> commands,
            int startAt)
        {
            IEnumerable<byte> bytes = new byte[] { };
            foreach (var command in commands.Skip(startAt))
            {
                // Invoke runs now, building each command; only the joining of the byte sequences
                // waits until the caller enumerates them.
                bytes = bytes.Concat(command.Invoke());
            }

            return bytes;
        }
        #endregion Mode 2 Configuration

        /// <summary>
        /// Null or empty input returns null instead of an empty array.
        /// </summary>
        private static byte[] HexCharsToNibbles(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var newValue = value;
            // An odd length gets a leading "0", so "ABC" becomes "0ABC" and then the bytes 0x0A,
            // 0xBC.
            if (value.Length % 2 != 0)
            {
                newValue = "0" + value;
            }

            var bytes = new byte[newValue.Length / 2];
            var charIndex = 0;
            // Two characters per byte, the high nibble first.
            for (var i = 0; i < bytes.Length; ++i)
            {
                var n1 = CharToNibble(newValue[charIndex++]) << 4;
                var n2 = CharToNibble(newValue[charIndex++]);
                bytes[i] = (byte)(n1 + n2);
            }

            return bytes;
        }

        private static byte CharToNibble(char hexChar)
        {
            // Upper-casing makes "a" through "f" match the same cases as "A" through "F".
            switch (hexChar.ToString().ToUpper())
            {
                case "0":
                    return 0;
                case "1":
                    return 1;
                case "2":
                    return 2;
                case "3":
                    return 3;
                case "4":
                    return 4;
                case "5":
                    return 5;
                case "6":
                    return 6;
                case "7":
                    return 7;
                case "8":
                    return 8;
                case "9":
                    return 9;
                case "A":
                    return 10;
                case "B":
                    return 11;
                case "C":
                    return 12;
                case "D":
                    return 13;
                case "E":
                    return 14;
                case "F":
                    return 15;
            }

            // Any character that is not a hex digit ends here with an ArgumentException.
            throw new ArgumentException(string.Format("<{_sessionId}> Invalid hex digit: {0}", hexChar), "hexChar");
        }
    }
}
