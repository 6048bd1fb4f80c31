namespace Ixdalin.FeatureBits
{
    /// <summary>
    /// The value is the index of the command's format byte in CommandBits.
    /// </summary>
    public enum CommandCodes
    {
        RequestSubscriptions = 16,
        AREX_COMMAND_REGISTER_FOR_INDICATIONS = 19
    }

    /// <summary>
    /// The value is the bit number in FeatureBits.
    /// </summary>
    public enum FeatureCodes
    {
        PanelTypeB5512 = 0,
        PanelType421O = 1
    }

    /// <summary>
    /// The value is the bit number in PieBits.
    /// </summary>
    public enum PieCodes
    {
        Points8000Full = 0
    }
}
