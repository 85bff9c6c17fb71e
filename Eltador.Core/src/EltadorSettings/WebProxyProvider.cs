/*
 * Builds the web proxy from the project settings on every request: either the system proxy, or a
 * fixed URL and port with credentials. ProxyChanged is raised whenever the settings are saved.
 */
using System;
using System.Net;
using Eltador.Network;

namespace Eltador.EltadorSettings;

public class WebProxyProvider : IWebProxyProvider
{
    private readonly IProjectSettings _settings;

    public event EventHandler ProxyChanged;

    public WebProxyProvider(IProjectSettings settings)
    {
        _settings = settings;
        // Raised on every save, whether or not the proxy settings changed.
        _settings.Saved += (a,b) => ProxyChanged?.Invoke(this, EventArgs.Empty);
    }

    public IWebProxy GetProxy(Uri requestUri = null)
    {
        var proxy = GenerateProxy();
        // Without a URI the proxy is always returned. For a URI the proxy bypasses, null is
        // returned, meaning a direct connection.
        return requestUri == null || !proxy.IsBypassed(requestUri) ? proxy : null;
    }

    private IWebProxy GenerateProxy()
    {
        if (_settings.WebProxySettings.UseSystemProxy)
        {
            return WebRequest.GetSystemWebProxy();
        }

        var proxy = new WebProxy(_settings.WebProxySettings.Url, _settings.WebProxySettings.Port)
        {
            Credentials = new NetworkCredential(_settings.WebProxySettings.Username,
                _settings.WebProxySettings.Password)
        };
        return proxy;
    }
}
