/*
 * Declares license server calls, each with its own request and response pair. They cover license
 * data, session start, continue and end, fixed-license activation and deactivation, crypto key
 * conversion, and a ping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.License;

namespace Eltador.License.Client
{
	public interface ILicenseClient
	{
		Task<GetLicenseDataResponse> GetLicenseDataAsync(GetLicenseDataRequest request);

		Task<StartSessionResponse> StartSessionAsync(StartSessionRequest     request);

		Task<ContinueSessionResponse> ContinueSessionAsync(ContinueSessionRequest request);

		Task<EndSessionResponse> EndSessionAsync(EndSessionRequest       request);

		Task<ActivateFixedLicenseResponse> ActivateFixedLicenseAsync(ActivateFixedLicenseRequest request);

		Task<DeactivateFixedLicenseResponse> DeactivateFixedLicenseAsync(DeactivateFixedLicenseRequest request);

		Task<ConvertCryptoLicenseKeyResponse> ConvertCryptoLicenseKeyAsync(ConvertCryptoLicenseKeyRequest request);

		/// <summary>
		/// The timeout is nullable and defaults to null. This is also the only call here that takes
		/// a cancellation token.
		/// </summary>
		Task<string> PingAsync(TimeSpan? timeout = default,
		                                               CancellationToken cancellationToken = default);
	}
}
