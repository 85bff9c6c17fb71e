/*
 * Implements ILicenseService by turning each service call into an HTTP request against the base
 * address held in the settings. Every request method builds its address the same way: it joins
 * settings.Uri with a relative path looked up from StringTable by number. It then passes the
 * transport, the address and the request object to HttpRequests.SendAsync and returns the typed
 * result. The transport and settings are set once at construction and shared by all calls, and the
 * class keeps no other state. GetSessionToken differs in sending no request body and reading the
 * reply as plain text.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.License;

namespace LicenseClient
{
  public class LicenseServiceClient : ILicenseService
  {
    /// <summary>
    /// Shared by every call. The constructor stores it as given, without checks.
    /// </summary>
    private readonly HttpTransport transport;
    private readonly ClientSettings settings;

    public LicenseServiceClient(
        HttpTransport transport,
        ClientSettings settings)
    {
      this.transport = transport;
      this.settings = settings;
    }

    public async System.Threading.Tasks.Task<GetLicenseDataResponse> GetLicenseData(
        GetLicenseDataRequest
            request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6651));
      // ConfigureAwait(false) lets the method continue without returning to the caller's
      // synchronization context. No cancellation token or timeout is passed, unlike in
      // GetSessionToken.
      return await HttpRequests.SendAsync<
        GetLicenseDataRequest, GetLicenseDataResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<StartSessionResponse> StartSession(
        StartSessionRequest
            request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6701));
      return await HttpRequests.SendAsync<
        StartSessionRequest, StartSessionResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<ContinueSessionResponse>
        ContinueSession(
        ContinueSessionRequest
            request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6495));
      return await HttpRequests.SendAsync<
        ContinueSessionRequest, ContinueSessionResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<EndSessionResponse> EndSession(
        EndSessionRequest request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6620));
      return await HttpRequests.SendAsync<
        EndSessionRequest, EndSessionResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<ActivateFixedLicenseResponse>
        ActivateFixedLicense(ActivateFixedLicenseRequest request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6454));
      return await HttpRequests.SendAsync<
        ActivateFixedLicenseRequest, ActivateFixedLicenseResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<DeactivateFixedLicenseResponse>
        DeactivateFixedLicense(DeactivateFixedLicenseRequest request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6575));
      return await HttpRequests.SendAsync<
        DeactivateFixedLicenseRequest, DeactivateFixedLicenseResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<ConvertCryptoLicenseKeyResponse>
        ConvertCryptoLicenseKey(
        ConvertCryptoLicenseKeyRequest
            request)
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6536));
      return await HttpRequests.SendAsync<
        ConvertCryptoLicenseKeyRequest, ConvertCryptoLicenseKeyResponse>(
        transport,
        uriString,
        request).ConfigureAwait(
        continueOnCapturedContext: false);
    }

    public async System.Threading.Tasks.Task<string> GetSessionToken(
        TimeSpan? timeout = null,
        CancellationToken
            cancellationToken = default(CancellationToken))
    {
      Uri uriString = new Uri(
          baseUri: settings.Uri,
          relativeUri: StringTable.GetString(6684));
      // The body argument is null, and the caller's timeout and token are passed through. The
      // using block disposes the response, and with it the content, even when a later step throws.
      using (HttpResponseMessage response = await HttpRequests.SendAsync(transport, uriString, null, cancellationToken, timeout).ConfigureAwait(continueOnCapturedContext: false))
      {
        // Throws for any non-success status, so an error page is never returned as a token.
        response.EnsureSuccessStatusCode();
        // Reads the body inside the using block, before the response is disposed, honouring the
        // same cancellation token.
        return await ContentReader.ReadAsStringAsync(response.Content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
      }
    }
  }
}
