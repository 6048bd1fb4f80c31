namespace Ixdalin.FeatureBits
{
    /// <summary>
    /// The sections of the panel's characteristics reply, as read by <see cref="PanelCharacteristicsService"/>.
    /// </summary>
    public class PanelCharacteristicsBytes
    {
        public byte[] PanelInfoBytes { get; set; }
        public byte[] CommandBits { get; set; }
        public byte[] FeatureBits { get; set; }
        public byte[] ProtocolBits { get; set; }
        public byte[] PieBits { get; set; }
    }
}
