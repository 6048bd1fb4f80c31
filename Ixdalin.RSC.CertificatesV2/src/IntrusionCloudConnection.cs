/*
 * Holds the settings of a cloud panel connection and gives it value equality. Two instances are
 * equal when they have the same runtime type, the same Allowed flag, the same four strings and
 * equal inherited Mode2ConnectionUser values. GetHashCode mixes those same fields, so equal
 * instances hash alike, and ToString prints every field except Mode2ConnectionUser.
 */
using Ixdalin.RSC.Certificates;

namespace Ixdalin.RSC.CertificatesV2
{
    public class IntrusionCloudConnection : ConnectionBase
    {
        public bool Allowed { get; set; }
        public string PanelCloudId { get; set; }
        public string PanelCloudToken { get; set; }
        public string ConnectionPasscode { get; set; }
        public string OverrideUri { get; set; }

        protected bool Equals(IntrusionCloudConnection other)
        {
            // The static string.Equals compares ordinally and treats two nulls as equal.
            return Allowed.Equals(other.Allowed) && string.Equals(PanelCloudId, other.PanelCloudId) &&
                   string.Equals(PanelCloudToken, other.PanelCloudToken) &&
                   string.Equals(ConnectionPasscode, other.ConnectionPasscode) &&
                   string.Equals(OverrideUri, other.OverrideUri) &&
                   Mode2ConnectionUser.Equals(other.Mode2ConnectionUser);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types means a subclass instance never equals an instance of
            // this class, which keeps Equals symmetric.
            if (obj.GetType() != GetType()) return false;
            return Equals((IntrusionCloudConnection) obj);
        }

        public override int GetHashCode()
        {
            int hashCode = Allowed.GetHashCode();
            // Each step multiplies by 397 and XORs in the next field, using 0 for null, and
            // overflow wraps in the default unchecked context. For example, Allowed true starts at
            // 1, so this step yields 397 XOR the PanelCloudId hash.
            hashCode = (hashCode * 397) ^ (PanelCloudId != null ? PanelCloudId.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (PanelCloudToken != null ? PanelCloudToken.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (ConnectionPasscode != null ? ConnectionPasscode.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (OverrideUri != null ? OverrideUri.GetHashCode() : 0);

            hashCode = (hashCode * 397) ^  (Mode2ConnectionUser != null ? Mode2ConnectionUser.GetHashCode() : 0);

            return hashCode;
        }
        public override string ToString()
        {
            return $"Allowed: {Allowed}, PanelCloudId: {PanelCloudId}, DealerId: {PanelCloudToken}, ConnectionPasscode: {ConnectionPasscode}, OverrideUri: {OverrideUri}";
        }
    }
}
