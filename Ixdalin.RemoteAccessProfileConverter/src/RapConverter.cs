/*
 * Decrypts a remote access profile with a fixed-key string cryptographer and deserializes its JSON
 * into a SecurityCertificate. For V2 profiles only, it maps that certificate to one of three
 * results: an encrypted SDK connect profile, dealer contact details, or display metadata. Each
 * public method repeats the same decrypt, deserialize and version check, so the methods share only
 * the two cryptographers and can be called in any order. A version mismatch surfaces as
 * NotSupportedException, and every other failure is wrapped in InvalidOperationException with the
 * original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Ixdalin.Cryptography.Interfaces;
using Ixdalin.RSC.Certificates;
using Ixdalin.RSC.CertificatesV2;
using Ixdalin.Security.Sdk.Interfaces;

using Newtonsoft.Json;

namespace Ixdalin.RemoteAccessProfileConverter
{

	/// <summary>
	/// Holds the dealer fields that RetrieveDealerInfo copies out of the profile, with one property
	/// per source field.
	/// </summary>
	public class RapDealerInfo
	{
		public string Name { get; set; }

		public string PhoneNumber { get; set; }

		public string Address { get; set; }

		public string Email { get; set; }

		public string Website { get; set; }

		public string ContactName { get; set; }

		/// <summary>
		/// With XML serialization, the logo bytes are written under the element named here.
		/// </summary>
		[XmlElement("LogoByteArray")]
		public byte[] LogoByteArray { get; set; }
	}

	/// <summary>
	/// Every method takes the raw encrypted profile bytes, not decrypted JSON.
	/// </summary>
	public interface IRapConverter
	{
		byte[] ConvertToSdkConnectProfile(byte[] remoteAccessProfile);

		RapDealerInfo RetrieveDealerInfo(byte[] remoteAccessProfile);

		SdkProfileMetadata RetrieveMetadata(byte[] remoteAccessProfile);
	}

	public class RapConverter : IRapConverter
	{
		/// <summary>
		/// This key is passed with the serialized connect data to the injected cryptographer, so
		/// whatever reads the SDK profile must use the same key.
		/// </summary>
		private const string SdkProfileKey = "<sdk-profile-encryption-key>";

		private readonly ICryptographer _cryptographer;
		/// <summary>
		/// This field is set up once per converter and used for the decryption step in all three
		/// methods.
		/// </summary>
		private readonly StringCryptographer _v2Cryptographer = new StringCryptographer("<rap-decryption-key>");

		/// <summary>
		/// The injected cryptographer is used only to encrypt the output of
		/// ConvertToSdkConnectProfile.
		/// </summary>
		public RapConverter(ICryptographer cryptographer)
		{
			_cryptographer = cryptographer;
		}

		public byte[] ConvertToSdkConnectProfile(byte[] remoteAccessProfile)
		{
			try
			{
				var decrypted = _v2Cryptographer.Decrypt(remoteAccessProfile);
				var rap = JsonConvert.DeserializeObject<SecurityCertificate>(decrypted);

				// The match is exact and ordinal, so "v2" or a missing (null) version both fail
				// this check.
				if (rap.CertificateVersion != "V2")
				{
					throw new NotSupportedException("RAP Version " + rap.CertificateVersion + " is not supported");
				}

				int dataLockCode;
				// The parse result is not checked, so a null or non-numeric code such as "12a"
				// leaves dataLockCode at 0.
				int.TryParse(rap.NetworkConnection.DataLockCode, out dataLockCode);

				// If NetworkConnection, IntrusionCloudConnection, WylessConnection or
				// AuthorizedUsers is missing, a NullReferenceException is thrown here and the
				// general catch below wraps it.
				var connectData = new ConnectData
				{
					CertificateGuid = rap.CertificateGuid,
					ExpirationDate = rap.ExpirationDate,
					StartDate = rap.StartDate,
					PanelName = rap.PanelName,
					ProductId = rap.ProductId,
					CloudInfo = new CloudInfo
					{
						Allowed = rap.IntrusionCloudConnection.Allowed,
						PanelCloudToken = rap.IntrusionCloudConnection.PanelCloudToken,
						OverrideUri = rap.IntrusionCloudConnection.OverrideUri,
						ConnectionPasscode = rap.IntrusionCloudConnection.ConnectionPasscode,
						Mode2ConnectionUser = rap.IntrusionCloudConnection.Mode2ConnectionUser,
						PanelCloudId = rap.IntrusionCloudConnection.PanelCloudId
					},
					NetworkInfo = new NetworkInfo
					{
						Allowed = rap.NetworkConnection.Allowed,
						ConnectionPasscode = rap.NetworkConnection.ConnectionPasscode,
						Mode2ConnectionUser = rap.NetworkConnection.Mode2ConnectionUser,
						PanelPort = rap.NetworkConnection.PanelPort,
						PanelIpAddress = rap.NetworkConnection.PanelIpAddress,
						EncryptionKey = rap.NetworkConnection.EncryptionKey,
						TimeoutSeconds = rap.NetworkConnection.TimeoutSeconds,
						DataLockCode = dataLockCode
					},
					WylessInfo = new WylessInfo
					{
						Allowed = rap.WylessConnection.Allowed,
						PanelPort = rap.WylessConnection.PanelPort,
						PanelIpAddress = rap.WylessConnection.PanelIpAddress,
						Mode2ConnectionUser = rap.WylessConnection.Mode2ConnectionUser,
						ConnectionPasscode = rap.WylessConnection.ConnectionPasscode
					},
					PanelUsers = new List<User>(rap.AuthorizedUsers.Select(x =>
						new User { UserIndex = x.UserIndex, UserName = x.UserName }
					))
				};

				// The connect data is serialized to JSON before encryption, so the output bytes
				// are encrypted JSON.
				var serializedConfigurationString = JsonConvert.SerializeObject(connectData);
				return _cryptographer.EncryptToBytes(serializedConfigurationString, SdkProfileKey);
			}
			catch (NotSupportedException)
			{
				// Rethrowing here keeps the version error distinct; without this clause, the
				// general catch would wrap it like any other failure.
				throw;
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Unable to convert RAP to Sdk Profile", e);
			}
		}

		public RapDealerInfo RetrieveDealerInfo(byte[] remoteAccessProfile)
		{
			try
			{
				var decrypted = _v2Cryptographer.Decrypt(remoteAccessProfile);
				var rap = JsonConvert.DeserializeObject<SecurityCertificate>(decrypted);

				if (rap.CertificateVersion != "V2")
				{
					throw new NotSupportedException("RAP Version " + rap.CertificateVersion + " is not supported");
				}

				// A profile without a DealerInfo section throws NullReferenceException, which is
				// wrapped as InvalidOperationException.
				return new RapDealerInfo
				{
					Address = rap.DealerInfo.Address,
					ContactName = rap.DealerInfo.ContactName,
					Email = rap.DealerInfo.Email,
					LogoByteArray = rap.DealerInfo.LogoByteArray,
					Name = rap.DealerInfo.Name,
					PhoneNumber = rap.DealerInfo.PhoneNumber,
					Website = rap.DealerInfo.Website
				};
			}
			catch (NotSupportedException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Unable to extract dealer info from RAP", e);
			}
		}

		public SdkProfileMetadata RetrieveMetadata(byte[] remoteAccessProfile)
		{
			try
			{
				var decrypted = _v2Cryptographer.Decrypt(remoteAccessProfile);
				var rap = JsonConvert.DeserializeObject<SecurityCertificate>(decrypted);

				if (rap.CertificateVersion != "V2")
				{
					throw new NotSupportedException("RAP Version " + rap.CertificateVersion + " is not supported");
				}

				// Each area, door and output entry becomes an EntityText tagged with the primary
				// language. A null list makes Select throw, and that error is wrapped below.
				var metaData = new SdkProfileMetadata
				{
					AreaText = rap.AreaInfoList.Select(x => new EntityText { Language = Languages.Primary, Number = x.Number, Text = x.Text }).ToList(),
					CertificateType = rap.CertificateType,
					DoorText = rap.DoorInfoList.Select(x => new EntityText { Language = Languages.Primary, Number = x.Number, Text = x.Text }).ToList(),
					ExpirationDate = rap.ExpirationDate,
					OutputText = rap.OutputInfoList.Select(x => new EntityText { Language = Languages.Primary, Number = x.Number, Text = x.Text }).ToList(),
					PanelName = rap.PanelName,
					ProductId = rap.ProductId,
					StartDate = rap.StartDate
				};

				if (rap.NetworkConnection.Allowed)
				{
					metaData.EnabledConnections.Add(TransportTypes.Network, string.Format("{0}: {1}", rap.NetworkConnection.PanelIpAddress, rap.NetworkConnection.PanelPort));
				}
				if (rap.IntrusionCloudConnection.Allowed)
				{
					// String concatenation treats a null OverrideUri as empty, which gives for
					// example "ID: 42; Uri: ".
					metaData.EnabledConnections.Add(TransportTypes.IntrusionCloud, "ID: " + rap.IntrusionCloudConnection.PanelCloudId + "; Uri: " + rap.IntrusionCloudConnection.OverrideUri);
				}
				return metaData;
			}
			catch (NotSupportedException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Unable to extract dealer info from RAP", e);
			}
		}
	}
}
