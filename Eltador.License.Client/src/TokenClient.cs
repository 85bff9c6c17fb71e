/*
 * Obtains an auth token by posting JSON credentials to a login path resolved against the
 * configured base URI. The injected transport and settings are only read, and each call builds its
 * own URI, content and response. A 401 response, a null body, or a body without a token all yield
 * null, while any other non-success status throws from EnsureSuccessStatusCode.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace LicenseClient
{
	public class TokenClient : ITokenProvider
	{
	    private readonly HttpTransport transport;
	
	    private readonly ClientSettings settings;
	
	    public TokenClient(HttpTransport transport,
	                         ClientSettings                     settings)
	    {
	        this.transport = transport;
	        this.settings = settings;
	    }
	
	    private Uri BaseUri => settings.Uri;
	
	    public async Task<AuthToken> RequestTokenAsync(string username,
	                                                                    string password,
	                                                                    CancellationToken cancellationToken = default)
	    {
	        // The relative path is resolved with standard Uri rules: if the base path lacks a
	        // trailing slash, its last segment is replaced rather than appended to.
	        Uri loginUri
	            = new Uri(BaseUri, StringTable.GetString(8181));
	        
	        string      json
	            = JsonConvert.SerializeObject(new LoginRequest
	            {
	                Username = username,
	                Password = password
	            });
	        StringContent       content
	                = new StringContent(json,
	                                    Encoding.UTF8,
	                                    StringTable.GetString(5930));
	        using HttpResponseMessage
	            response = await HttpRequests.PostAsync(transport,
	                                                                                                   loginUri,
	                                                                                                   content,
	                                                                                                   cancellationToken)
	                                                                .ConfigureAwait(false);
	
	        // Bad credentials return null instead of throwing, so callers can tell a refused login
	        // apart from a transport or server error.
	        if (response.StatusCode == HttpStatusCode.Unauthorized)
	            return null;
	
	        response.EnsureSuccessStatusCode();
	
	        // ConfigureAwait(false), here and on the post above, avoids resuming on a captured
	        // synchronization context.
	        TokenResponse       tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(await ContentReader
	                                                                 .ReadAsStringAsync(response.Content,
	                                                                                           cancellationToken)
	                                                                 .ConfigureAwait(false));
	        
	        if (tokenResponse == null || tokenResponse.Token == null)
	            return null;
	
	        // Domain is the host of the resolved login URI, so it follows settings.Uri.
	        return new AuthToken
	        {
	            Domain = loginUri.Host,
	            Token  = tokenResponse.Token
	        };
	    }
	}
}
