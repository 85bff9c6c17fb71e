/*
 * Disposable contract exposing four events, two for executed tools and tool modes and two for
 * requests for them, plus RefreshTool, which targets a single tool by Guid.
 */
using System;

namespace Eltador.Sollavex.Plugin.Api;

public interface IToolApi : IDisposable
{
    event EventHandler<Models.ToolExecutedEventArgs>? ToolExecuted;
    event EventHandler<Models.ToolModeExecutedEventArgs>? ToolModeExecuted;
    event EventHandler<Models.ToolsRequestedEventArgs>? ToolsRequested;
    event EventHandler<Models.ToolModesRequestedEventArgs>? ToolModesRequested;
    void RefreshTool(Guid toolId);
}
