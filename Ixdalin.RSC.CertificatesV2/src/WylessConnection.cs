/*
 * Holds the panel address, port and passcode for this connection type, with value equality over
 * those fields, Allowed and the inherited Mode2ConnectionUser. Equals(object) requires the exact
 * same runtime type.
 */
using System;
using Ixdalin.RSC.Certificates;

namespace Ixdalin.RSC.CertificatesV2
{
    public class WylessConnection : ConnectionBase
    {
        public bool Allowed { get; set; }
        public string PanelIpAddress { get; set; }
        public int PanelPort { get; set; }
        public string ConnectionPasscode { get; set; }

        protected bool Equals(WylessConnection other)
        {
            return Allowed.Equals(other.Allowed) && string.Equals(PanelIpAddress, other.PanelIpAddress) && PanelPort == other.PanelPort && string.Equals(ConnectionPasscode, other.ConnectionPasscode) && Mode2ConnectionUser.Equals(other.Mode2ConnectionUser);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((WylessConnection)obj);
        }

        public override int GetHashCode()
        {
            // Allowed is not mixed into the hash, so two instances that differ only in Allowed get
            // the same hash. This still agrees with Equals, because every field that is hashed is
            // also compared.
            var hashCode = PanelIpAddress != null ? PanelIpAddress.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ PanelPort;
            hashCode = (hashCode * 397) ^ (ConnectionPasscode != null ? ConnectionPasscode.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Mode2ConnectionUser != null ? Mode2ConnectionUser.GetHashCode() : 0);

            return hashCode;
        }
        public override string ToString()
        {
            // Mode2ConnectionUser does not appear in this text.
            return $"Allowed: {Allowed}, PanelIpAddress: {PanelIpAddress}, PanelPort: {PanelPort}, ConnectionPasscode: {ConnectionPasscode}";
        }
    }
}
