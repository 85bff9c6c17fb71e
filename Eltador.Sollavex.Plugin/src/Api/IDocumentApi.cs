/*
 * Disposable contract that raises DocumentsChanged and reports a pair of refresh flags for an
 * integer document id.
 */
using System;

namespace Eltador.Sollavex.Plugin.Api;

public interface IDocumentApi : IDisposable
{
    event EventHandler<Models.DocumentsChangedEventArgs>? DocumentsChanged;

    (bool RenderQueueInitialized, bool RefreshObjects) GetRefreshedState(int documentId);
}
