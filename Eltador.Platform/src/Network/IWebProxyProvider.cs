using System;
using System.Net;

namespace Eltador.Network;

/// <summary>
/// Provides web proxy services.
/// </summary>
public interface IWebProxyProvider
{
    /// <inheritdoc cref="IWebProxy.ProxyChanged" />
    event EventHandler ProxyChanged;

    /// <inheritdoc cref="IWebProxy.GetProxy(Uri)" />
    IWebProxy GetProxy(Uri requestUri = null!);
}
