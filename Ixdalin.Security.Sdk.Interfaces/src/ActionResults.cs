namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Indicates the result of a communication with the panel.
    /// </summary>
    public enum ActionResults
    {
        /// <summary>
        /// The non specific error
        /// </summary>
        NonSpecificError = 0x00,

        /// <summary>
        /// The checksum failure
        /// </summary>
        ChecksumFailure = 0x01,

        /// <summary>
        /// The invalid length size
        /// </summary>
        InvalidLengthSize = 0x02,

        /// <summary>
        /// The invalid command
        /// </summary>
        InvalidCommand = 0x03,

        /// <summary>
        /// The invalid interface state
        /// </summary>
        InvalidInterfaceState = 0x04,

        /// <summary>
        /// The data out of range
        /// </summary>
        DataOutOfRange = 0x05,

        /// <summary>
        /// The no authority
        /// </summary>
        NoAuthority = 0x06,

        /// <summary>
        /// The unsupported command
        /// </summary>
        UnsupportedCommand = 0x07,

        /// <summary>
        /// The cannot arm panel
        /// </summary>
        CannotArmPanel = 0x08,

        /// <summary>
        /// The invalid remote id
        /// </summary>
        InvalidRemoteId = 0x09,

        /// <summary>
        /// The invalid license
        /// </summary>
        InvalidLicense = 0x0A,

        /// <summary>
        /// The invalid magic number
        /// </summary>
        InvalidMagicNumber = 0x0B,

        /// <summary>
        /// The expired license
        /// </summary>
        ExpiredLicense = 0x0C,

        /// <summary>
        /// The expired magic number
        /// </summary>
        ExpiredMagicNumber = 0x0D,

        /// <summary>
        /// The unsupported format version
        /// </summary>
        UnsupportedFormatVersion = 0x0E,

        /// <summary>
        /// The no rf device with that rfid
        /// </summary>
        NoRfDeviceWithThatRfid = 0xE0,

        /// <summary>
        /// The bad rfid not proper format
        /// </summary>
        BadRfidNotProperFormat = 0xE1,

        /// <summary>
        /// The too many rf devices for panel
        /// </summary>
        TooManyRfDevicesForPanel = 0xE2,

        /// <summary>
        /// The duplicate rfid
        /// </summary>
        DuplicateRfid = 0xE3,

        /// <summary>
        /// The duplicate access card
        /// </summary>
        DuplicateAccessCard = 0xE4,

        /// <summary>
        /// The bad access card data
        /// </summary>
        BadAccessCardData = 0xE5,

        /// <summary>
        /// The bad language choice
        /// </summary>
        BadLanguageChoice = 0xE6,

        /// <summary>
        /// The bad supervision mode selection
        /// </summary>
        BadSupervisionModeSelection = 0xE7,

        /// <summary>
        /// The bad enable disable choice
        /// </summary>
        BadEnableDisableChoice = 0xE8,

        /// <summary>
        /// The bad month
        /// </summary>
        BadMonth = 0xE9,

        /// <summary>
        /// The bad day
        /// </summary>
        BadDay = 0xEA,

        /// <summary>
        /// The bad hour
        /// </summary>
        BadHour = 0xEB,

        /// <summary>
        /// The bad minute
        /// </summary>
        BadMinute = 0xEC,

        /// <summary>
        /// The bad time edit choice
        /// </summary>
        BadTimeEditChoice = 0xED,

        /// <summary>
        /// The invalid product type
        /// </summary>
        InvalidProductType = 0xF0,

        /// <summary>
        /// The unsupported panel version
        /// </summary>
        UnsupportedPanelVersion = 0xF1,

        /// <summary>
        /// The setup encryption failed
        /// </summary>
        SetupEncryptionFailed = 0xF2,

        /// <summary>
        /// The protocol login failed
        /// </summary>
        ProtocolLoginFailed = 0xF3,

        /// <summary>
        /// The user login failed
        /// </summary>
        UserLoginFailed = 0xF4,

        /// <summary>
        /// The invalid protocol indicator
        /// </summary>
        InvalidProtocolIndicator = 0xF5,

        /// <summary>
        /// The operation cancelled
        /// </summary>
        OperationCancelled = 0xF6,

        /// <summary>
        /// The unsupported transport
        /// </summary>
        UnsupportedTransport = 0xF7,

        /// <summary>
        /// The transport not allowed
        /// </summary>
        TransportNotAllowed = 0xF8,

        /// <summary>
        /// The timeout
        /// </summary>
        Timeout = 0xF9,

        /// <summary>
        /// The transport connect failed
        /// </summary>
        TransportConnectFailed = 0xFA,

        /// <summary>
        /// The too many connections
        /// </summary>
        TooManyConnections = 0xFB,

        /// <summary>
        /// Special success value for A3
        /// </summary>
        Success = 0xFF,

        // Results of the SDK itself, which no panel sends.
        None = 0x100,
        Exception,
        ConnectionFailed,
        UnacceptableCommand,
        UnexpectedReplyType,
        PanelRejected,
        ReceiveReplyFailed,
        InvalidPassword,
        CsmHttpError,
        CsmCertNotEnabled,
        FailedNoTransport,
        Unknown,
        ProfileExpiredOrNotYetActive,
        PanelNotAvailable,
        InvalidPanelProtocolVersion,
        InvalidConnectionData,
        EntityNotValid,
        RequestedAuthorityLevelOutOfRange,
        RequestedAuthorityLevelNumberInvalid,
        RequestedAuthorityCountOutOfRange
    }
}
