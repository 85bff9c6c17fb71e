/*
 * Requests an upload URL for an asset, sends the asset's bytes or stream there by HTTP PUT, and
 * then reports completion by JSON POST. The URL lookup and completion calls go through the
 * Authorized client of the shared HttpClients. The PUT goes through its Unauthorized client, so
 * the upload target is reached without those credentials.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Eltador.AssetManagement;


namespace LicenseClient
{
	public class AssetClient : IAssetUploader
	{ 
		private readonly HttpClients _token;
		private readonly ClientSettings _clients;

		public AssetClient(HttpClients token, ClientSettings clients)
		{
			
			_token = token;
			_clients = clients;
		}

		private Uri BaseUri => new Uri(_clients.Uri, StringTable.GetString(5300));

		public async Task<string> GetAssetUploadUrl(Guid assetId, String fileName)
		{
			var uri = new Uri(BaseUri, string.Format(StringTable.GetString(8094), assetId, fileName));
			var uploadUrlResult = await HttpRequests.GetJsonAsync<UploadUrlResponse>(_token.Authorized, uri).ConfigureAwait(false);

			return uploadUrlResult.TargetUri;
		}

		public Task UploadAsset(string url, byte[] data)
		{
			return PutContent(url, new ByteArrayContent(data)
			{
				Headers =
				{
					ContentType = new MediaTypeHeaderValue(StringTable.GetString(5513))

				}
			});
		}

		public Task UploadAssetStream(string url, Stream data)
		{
			return PutContent(url, new StreamContent(data)
			{
				Headers =
				{
					ContentType = new MediaTypeHeaderValue(StringTable.GetString(5513))

				}
			});
		}

		/// <summary>
		/// Throws HttpRequestException on a non-success status, and disposing the request also
		/// disposes the content.
		/// </summary>
		private async Task PutContent(string url, HttpContent content)
		{
			using (var request = new HttpRequestMessage(HttpMethod.Put, url))
			{
				request.Content = content;

				using (var response = await _token.Unauthorized.SendAsync(request).ConfigureAwait(false))
				{
					response.EnsureSuccessStatusCode();
				}
			}
		}

		public async Task CompleteAssetUpload(AssetUploadCompletionRequest assetUploadCompletionRequest)
		{
			var uri = new Uri(BaseUri, StringTable.GetString(8063));

			await HttpRequests.PostJsonAsync<HttpResponseMessage>(_token.Authorized, uri, assetUploadCompletionRequest).ConfigureAwait(false);
		}
	}
}
