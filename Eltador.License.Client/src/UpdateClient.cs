/*
 * Wraps calls to an update service: each method resolves a path from StringTable against the base
 * Uri in ClientSettings and sends it through HttpRequests over the shared HttpTransport. The three
 * GET methods format platform, release kind and target into their paths.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Eltador;
using Eltador.UpdateNotifications;

namespace LicenseClient {
	public class UpdateClient : ApiClientBase3 {
		private readonly HttpTransport config;
		private readonly ClientSettings proxyConfig;

		public UpdateClient(HttpTransport config, ClientSettings proxyConfig) {
			this.config = config;
			this.proxyConfig = proxyConfig;
		}

		/// <summary>
		/// Read on every access, so each request uses the settings' current Uri.
		/// </summary>
		private Uri Uri { get { return proxyConfig.Uri; } }

		public async Task<UpdateDataResponse> PostUpdateDataAsync(UpdateDataRequest request) {
			var url = new Uri(Uri, StringTable.GetString(5894));
			return await HttpRequests.PostAsync<UpdateDataRequest, UpdateDataResponse>(this.config, url, request).ConfigureAwait(false);
		}

		public async Task<string> GetReleaseNotesAsync(Platform platform, ReleaseKind release, Target target) {
			var url = new Uri(Uri, string.Format(StringTable.GetString(5839), platform, release, target));
			// The response is disposed when the using block ends, after the body has been read.
			using (var httpResponse = await HttpRequests.GetAsync(this.config, url, default(CancellationToken), null).ConfigureAwait(false)) {
				if (httpResponse.IsSuccessStatusCode) {
					return await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
				} else {
					// A failed status yields an empty string rather than an exception, the same
					// result as empty notes.
					return string.Empty;
				}
			}
		}

		public async Task<Installer> GetInstallerAsync(Platform platform, ReleaseKind release, Target target) {
			var url = new Uri(Uri, string.Format(StringTable.GetString(5780), platform, release, target));
			// The default token means callers cannot cancel this request.
			return await HttpRequests.GetAsync<Installer>(this.config, url, default(CancellationToken), null).ConfigureAwait(false);
		}

		public async Task<InstallerCollection> GetInstallersAsync(Platform platform, ReleaseKind release, Target target) {
			var url = new Uri(Uri, string.Format(StringTable.GetString(5735), platform, release, target));
			return await HttpRequests.GetAsync<InstallerCollection>(this.config, url, default(CancellationToken), null).ConfigureAwait(false);
		}
	}
}
