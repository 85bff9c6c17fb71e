/*
 * Lets the native side pull tool definitions from managed code and report tool activity back. The
 * constructor registers four callbacks. GetTools and GetToolModes raise request events whose
 * handlers fill a result array, which is marshaled element by element into a span. The two execute
 * callbacks raise ToolExecuted and ToolModeExecuted. Dispose registers an empty callback set in
 * place of these.
 */
using System;
using System.Linq;
using Eltador.Core;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api;

public partial class ToolApi : Disposable, IToolApi, IDisposable
{
    private readonly ILogger _logger;

    public ToolApi(ILogger logger)
    {
        _logger = logger;

        _callbacks = new NativeToolApi.ToolCallbacks(
            GetTools,
            GetToolModes,
            OnToolModeExecute,
            OnToolExecute
        );

        NativeToolApi.SetCallbacks(in _callbacks.Value);
    }

    public event EventHandler<ToolExecutedEventArgs> ToolExecuted;
    public event EventHandler<ToolModeExecutedEventArgs> ToolModeExecuted;
    public event EventHandler<ToolsRequestedEventArgs> ToolsRequested;
    public event EventHandler<ToolModesRequestedEventArgs> ToolModesRequested;

    public void RefreshTool(Guid toolId)
    {
        NativeToolApi.RefreshTool(in toolId);
    }

    private void OnToolExecute(in Guid toolId)
    {
        ToolExecuted.InvokeAndCatch(this, new ToolExecutedEventArgs(toolId), _logger);
    }

    private void OnToolModeExecute(in NativeToolApi.ToolModeExecutedEventArgs args)
    {
        ToolModeExecuted.InvokeAndCatch(this, args.Unmarshal(), _logger);
    }

    private ManagedSpan<NativeToolApi.Tool> GetTools()
    {
        // When no result array was set, a default span is returned instead of an empty one.
        if (TryRequestTools(out var tools))
            return ManagedSpan.Create(tools.Select(m => NativeToolApi.Marshal(m)).ToArray());

        return default;
    }

    private bool TryRequestTools(out Tool[] tools)
    {
        // Handlers set ResultTools on this shared args object, and whatever value it holds after
        // the event has run is returned.
        var args = new ToolsRequestedEventArgs();
        ToolsRequested.InvokeAndCatch(this, args, _logger);
        tools = args.ResultTools;
        return args.ResultTools is not null;
    }

    private ManagedSpan<NativeToolApi.ToolMode> GetToolModes(in Guid toolId)
    {
        if (TryRequestToolModes(toolId, out var toolModes))
            return ManagedSpan.Create(toolModes.Select(m => NativeToolApi.Marshal(m)).ToArray());

        return default;
    }

    private bool TryRequestToolModes(Guid toolId, out ToolMode[] toolModes)
    {
        var args = new ToolModesRequestedEventArgs(toolId);
        ToolModesRequested.InvokeAndCatch(this, args, _logger);
        toolModes = args.ResultToolModes;
        return args.ResultToolModes is not null;
    }

    protected override void Dispose(bool disposing)
    {
        // Clears the registration made in the constructor, whether disposing is true or false.
        NativeToolApi.ToolCallbacks callbacks = default;
        NativeToolApi.SetCallbacks(in callbacks);
    }
}
