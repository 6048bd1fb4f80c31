/*
 * Holds the address, port, timeout and credential strings of a direct network panel connection,
 * with value equality over all of them plus the inherited Mode2ConnectionUser. Equals(object)
 * accepts only an object of the exact same runtime type before the typed comparison runs.
 * GetHashCode folds in the same fields in the same pattern, so equal instances always produce
 * equal hashes.
 */
using Ixdalin.RSC.Certificates;

namespace Ixdalin.RSC.CertificatesV2
{
    public class NetworkConnection : ConnectionBase
    {
        public bool Allowed { get; set; }
        public string PanelIpAddress { get; set; }
        public int PanelPort { get; set; }
        public int TimeoutSeconds { get; set; }
        public string ConnectionPasscode { get; set; }
        public string DataLockCode { get; set; }
        public string EncryptionKey { get; set; }

        protected bool Equals(NetworkConnection other)
        {
            // Port and timeout compare as plain integers. The strings use the static
            // string.Equals, so null matches null.
            return Allowed.Equals(other.Allowed) && string.Equals(PanelIpAddress, other.PanelIpAddress) &&
                   PanelPort == other.PanelPort && TimeoutSeconds == other.TimeoutSeconds &&
                   string.Equals(ConnectionPasscode, other.ConnectionPasscode) &&
                   string.Equals(DataLockCode, other.DataLockCode) && string.Equals(EncryptionKey, other.EncryptionKey) && Mode2ConnectionUser.Equals(other.Mode2ConnectionUser);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((NetworkConnection) obj);
        }

        public override int GetHashCode()
        {
            int hashCode = Allowed.GetHashCode();
            hashCode = (hashCode * 397) ^ (PanelIpAddress != null ? PanelIpAddress.GetHashCode() : 0);
            // Integer fields are XORed in as their own value. A PanelPort of 0 leaves the product
            // unchanged, so the result equals the previous hash times 397.
            hashCode = (hashCode * 397) ^ PanelPort;
            hashCode = (hashCode * 397) ^ TimeoutSeconds;
            hashCode = (hashCode * 397) ^ (ConnectionPasscode != null ? ConnectionPasscode.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (DataLockCode != null ? DataLockCode.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (EncryptionKey != null ? EncryptionKey.GetHashCode() : 0);
            // A null Mode2ConnectionUser adds 0 here, as the null strings do above.
            hashCode = (hashCode * 397) ^ (Mode2ConnectionUser != null ? Mode2ConnectionUser.GetHashCode() : 0);

            return hashCode;
        }
        public override string ToString()
        {
            // Mode2ConnectionUser is the only compared field left out of this text.
            return $"Allowed: {Allowed}, PanelIpAddress: {PanelIpAddress}, PanelPort: {PanelPort}, TimeoutSeconds: {TimeoutSeconds}, ConnectionPasscode: {ConnectionPasscode}, DataLockCode: {DataLockCode}, EncryptionKey: {EncryptionKey}";
        }
    }
}
