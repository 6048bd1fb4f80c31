/*
 * Plain data classes for a V2 remote access profile, filled from JSON. SecurityCertificate holds
 * the profile's identity (version, GUID and type) and its validity window from StartDate to
 * ExpirationDate. It also holds the panel's name and product id, one object per connection kind,
 * the list of authorized users, the dealer's contact details, and the numbers and texts of areas,
 * doors and outputs.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.RSC.CertificatesV2
{
    /// <summary>
    /// A V2 remote access profile (RAP) as its issuer writes it, JSON inside the encryption.
    /// </summary>
    public class SecurityCertificate
    {
        public string CertificateVersion { get; set; }
        public Guid CertificateGuid { get; set; }
        public string CertificateType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string PanelName { get; set; }
        public ProductIds ProductId { get; set; }
        public IntrusionCloudConnection IntrusionCloudConnection { get; set; }
        public NetworkConnection NetworkConnection { get; set; }
        public WylessConnection WylessConnection { get; set; }
        /// <summary>
        /// Each entry pairs a panel user index with the name shown for that user.
        /// </summary>
        public List<AuthorizedUser> AuthorizedUsers { get; set; }
        public DealerInfo DealerInfo { get; set; }
        public List<EntityInfo> AreaInfoList { get; set; }
        public List<EntityInfo> DoorInfoList { get; set; }
        public List<EntityInfo> OutputInfoList { get; set; }
    }

    public class AuthorizedUser
    {
        public int UserIndex { get; set; }
        public string UserName { get; set; }
    }

    public class DealerInfo
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string ContactName { get; set; }
        /// <summary>
        /// The dealer logo as raw bytes; nothing here checks or converts an image format.
        /// </summary>
        public byte[] LogoByteArray { get; set; }
    }

    /// <summary>
    /// The number and text of an area, door or output.
    /// </summary>
    public class EntityInfo
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }
}
