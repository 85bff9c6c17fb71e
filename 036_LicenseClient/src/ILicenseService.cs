using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.License;

namespace LicenseClient
{
	/// <summary>
	/// Client for license data, usage sessions and fixed-license activation.
	/// </summary>
	public interface ILicenseService
	{
		Task<GetLicenseDataResponse> GetLicenseData(GetLicenseDataRequest request);

		/// <summary>
		/// A session runs StartSession, then any number of ContinueSession calls, then EndSession.
		/// </summary>
		Task<StartSessionResponse> StartSession(StartSessionRequest     request);

		Task<ContinueSessionResponse> ContinueSession(ContinueSessionRequest request);

		Task<EndSessionResponse> EndSession(EndSessionRequest       request);

		Task<ActivateFixedLicenseResponse> ActivateFixedLicense(ActivateFixedLicenseRequest request);

		Task<DeactivateFixedLicenseResponse> DeactivateFixedLicense(DeactivateFixedLicenseRequest request);

		Task<ConvertCryptoLicenseKeyResponse> ConvertCryptoLicenseKey(ConvertCryptoLicenseKeyRequest request);

		/// <summary>
		/// A null timeout leaves the wait time to the implementation.
		/// </summary>
		Task<string> GetSessionToken(TimeSpan? timeout = default,
		                                               CancellationToken cancellationToken = default);
	}
}
