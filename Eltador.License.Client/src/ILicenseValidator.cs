/*
 * Declares checks of a license key string against public key bytes, each returning a LicenseError;
 * two overloads also output the parsed key data.
 */
using Eltador.License.Dto;

namespace Eltador.License.Utils
{
	public interface IClientLicenseCrypto
	{
		LicenseError ParseAndValidateLicenseKey(string    licenseKey,
		                                               byte[]    publicKey,
		                                               out ILicenseKeyData licenseData);

		/// <summary>
		/// TLicenseKeyData must be a class implementing ILicenseKeyData, so the out value can take
		/// the caller's concrete type.
		/// </summary>
		LicenseError ParseAndValidateLicenseKey<TLicenseKeyData>(string     licenseKey,
		                                                                                  byte[]     publicKey,
		                                                                                  out TLicenseKeyData licenseData)
		    where TLicenseKeyData : class, ILicenseKeyData;

		LicenseError ValidateLicenseKey(string licenseKey, byte[] publicKey);
	}
}
