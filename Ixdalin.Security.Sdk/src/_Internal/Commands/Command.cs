using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.AutoMapping;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands
{
    /// <summary>
    /// A command sent to the panel; setting ReplyBytes decodes the reply header and sets
    /// ActionResult.
    /// </summary>
    internal class Command : ICommand
    {
        private byte[] _replyBytes;

        public Command(string commandDescription, CommandTypes commandType, int sessionId)
        {
            CommandDescription = commandDescription;
            CommandType = commandType;
            SessionId = sessionId;
            // The display string is built only when it is asked for, so CommandBytes may be set
            // after construction.
            CommandBytesForDisplay = () => CommandBytes.ToFormattedString();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the command bytes to send to the panel
        /// </summary>
        public byte[] CommandBytes { get; internal set; }
        public Func<string> CommandBytesForDisplay { get; internal set; }

        /// <summary>
        /// <para>Gets or sets a description of the command used for logging and display</para>
        /// <para>typically this will be the class name derived from <see cref="ICommand"/></para>
        /// </summary>
        public string CommandDescription { get; private set; }

        /// <summary>
        /// Gets or sets the type of command that this command class represents. This type is used to match replies
        /// that the panel may send.
        /// </summary>
        public CommandTypes CommandType { get; private set; }

        /// <summary>
        /// Gets or sets a transaction/sequence number to associate with this command and the panel's reply.
        /// Using this value may be useful when a Task based command takes a period of time to complete.
        /// 
        /// It must be unique for replyable commands (i.e. on ready, etc.)
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// Gets or sets the result of executing the command.
        /// </summary>
        public ActionResults? ActionResult { get; set; }

        /// <summary>
        /// Gets or sets the reply queue for this command (if specified)
        /// </summary>
        public IReplyQueue<ICommand> ReplyQueue { get; set; }

        /// <summary>
        /// Gets or sets the reply bytes from the panel for this command.
        /// </summary>
        public byte[] ReplyBytes
        {
            get { return _replyBytes; }
            set
            {
                _replyBytes = value;

                // The first reply byte is always the reply type; an empty array throws here.
                ReplyType = (CommandTypes)_replyBytes[0];

                int startIndexForReplyData;

                // Which header layout to use depends on the command that was sent, not on the
                // reply type byte.
                if (CommandType == CommandTypes.Batch)
                {
                    // Batch header: type, big-endian 2 byte length, response type, response count,
                    // then data from byte 5. For example, length bytes 0x01 and 0x02 give 258.
                    ReplyLength = (_replyBytes[1] * 256) + _replyBytes[2]; // 2 bytes long
                    ResponseType = (ResponseTypes)_replyBytes[3]; // AKA the AcknowledgeType
                    NumberOfResponses = _replyBytes[4];
                    startIndexForReplyData = 5;
                }
                else if (CommandType == CommandTypes.Extended)
                {
                    // Extended header has the same 2 byte length but no count byte, so data starts
                    // at byte 4 and, as for a single command, a reply other than a NAK counts as one.
                    ReplyLength = (_replyBytes[1] * 256) + _replyBytes[2]; // 2 bytes long
                    ResponseType = (ResponseTypes)_replyBytes[3]; // AKA the AcknowledgeType
                    NumberOfResponses = ResponseType == ResponseTypes.Nak ? 0 : 1;
                    startIndexForReplyData = 4;
                }
                else
                {
                    // Short header: type, 1 byte length, response type, then data from byte 3.
                    ReplyLength = _replyBytes[1]; // 1 byte long
                    ResponseType = (ResponseTypes)_replyBytes[2]; // AKA the AcknowledgeType
                    // A single command counts as one response unless the panel replied with a NAK.
                    NumberOfResponses = ResponseType == ResponseTypes.Nak ? 0 : 1;
                    startIndexForReplyData = 3;
                }

                // A reply that is only a header gets an empty data array rather than null.
                if (_replyBytes.Length > startIndexForReplyData)
                {
                    ReplyData = _replyBytes.Skip(startIndexForReplyData).ToArray();
                }
                else
                {
                    ReplyData = new byte[0];
                }

                // A reply type that does not match the command type overrides the NAK and ACK
                // handling below.
                if (ReplyType != CommandType)
                {
                    // the reply is definitely not any kind of success reply

                    ActionResult = ActionResults.UnexpectedReplyType;
                    return;
                }

                // A NAK carrying exactly one data byte uses that byte directly as the result code;
                // any other data length gives PanelRejected.
                if (ResponseType == ResponseTypes.Nak)
                {
                    // this is a NAK... now check if we have a reason included that's not part of any command...
                    if (ReplyData.Length == 1)
                    {
                        ActionResult = (ActionResults)ReplyData.First();
                        return;
                    }

                    ActionResult = ActionResults.PanelRejected;
                }
                else
                {

                    // No body was provided by the panel which indicates an ACK... but more is needed by normal commands for example.  This is done after the
                    // header and body are updated in order to set the command status correctly.
                    ActionResult = ActionResults.Success;
                }
            }
        }

        /// <summary>
        /// Gets the reply length provided by the panel to help return the correct number of bytes to us.
        /// </summary>
        public int ReplyLength { get; private set; }

        /// <summary>
        /// Gets the reply type provided by the panel.
        /// </summary>
        public ResponseTypes ResponseType { get; private set; }

        /// <summary>
        /// Gets or sets the number of responses from the panel.  This is relevent when sending a batch command which
        /// may have multiple commands contained within.  Otherwise, the value is 1.
        /// </summary>
        public int NumberOfResponses { get; set; }

        /// <summary>
        /// Gets the body of the reply provided by the panel.
        /// </summary>
        public byte[] ReplyData { get; private set; }

        /// <summary>
        /// A human readable description of the reply
        /// </summary>
        public string ReplyDescription
        {
            get { return $"{CommandDescription} reply [{ActionResult}]"; }
        }

        /// <summary>
        /// A func called before the response is returned so that some function can manipulate the project object to return a different type to the client expecting a Task.
        /// </summary>
        public Func<Task<object>> DecodeReply { get; set; }

        public CommandTypes ReplyType { get; private set; }
        #endregion

        #region Methods
        public override string ToString()
        {
            return $"<{SessionId}>CommandDescription: {CommandDescription}, TransactionId: {TransactionId}";
        }

        public int SessionId { get; }


        #endregion
    }
}
