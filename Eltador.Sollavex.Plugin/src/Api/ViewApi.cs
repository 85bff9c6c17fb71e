/*
 * Wraps the native view API for managed callers. It registers a native callback on construction,
 * turns native view lists into ViewListChanged events, and converts between model and native view
 * data. Strings are pinned only for the length of each native call, and disposal clears the
 * registered callback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;
using Eltador.Sollavex.Plugin.Geolocation;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
using NativeViewApi = Eltador.Sollavex.Plugin.Api.Marshaling.NativeViewApi;

namespace Eltador.Sollavex.Plugin.Api;

public partial class ViewApi : Disposable, IViewApi
{
	private readonly ILogger _logger;
	/// <summary>
	/// Holding the delegate in a field keeps it reachable while native code holds the function
	/// pointer made from it.
	/// </summary>
	private readonly DoNotInline<NativeViewApi.ViewEventCallback> _callback;

	public event EventHandler<ViewChangeEventArgs>? ViewListChanged;

	public ViewApi(ILogger logger)
	{
		_logger = logger;
		_callback = new DoNotInline<NativeViewApi.ViewEventCallback>(OnViewEvent);

		NativeViewApi.SetCallback(_callback.Value);
	}

	public bool TryGetViewData(int viewId, [NotNullWhen(true)] out ViewData? viewData)
	{
		var optionalViewData = NativeViewApi.TryGetViewData(viewId);
		if (optionalViewData)
		{
			viewData = optionalViewData.Value.Unmarshal();
			return true;
		}

		viewData = null;
		return false;
	}

	public unsafe bool TryGetHeliodonForView(int viewId, [NotNullWhen(true)] out Heliodon? heliodon)
	{
		// The using disposes the boxed result at the end of the method, after Unmarshal has copied
		// the native heliodon into managed memory.
		using var optionalRawHeliodon = NativeViewApi.TryGetHeliodonForView(viewId);
		if (optionalRawHeliodon)
		{
			var rawHeliodon = optionalRawHeliodon.Value->Unmarshal();
			heliodon = HeliodonParser.Parse(rawHeliodon);

			return true;
		}

		heliodon = null;
		return false;
	}

	public virtual unsafe void CreateView(string name, ViewData viewData)
	{
		// Empty names are rejected too, with ArgumentNullException rather than ArgumentException.
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentNullException(nameof(name));
		}

		// Pinning keeps the string's characters in place only inside this block, so the span must
		// not be used after it.
		fixed (char* data = name)
		{
			var span = new UnmanagedSpan<char>(data, name.Length);
			var value = new NativeViewApi.ViewData(viewData.ViewMatrix, viewData.Projection,
				viewData.PerspectiveDistance, viewData.ClipRect);
			NativeViewApi.CreateView(span, value);
		}
	}

	public unsafe bool TryRenameView(int viewId, string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentNullException(nameof(name));
		}

		fixed (char* data = name)
		{
			var span = new UnmanagedSpan<char>(data, name.Length);
			var result = NativeViewApi.TryRenameView(viewId, span);

			// Only a successful rename rereads all views and raises ViewListChanged.
			if (result)
			{
				InvokeViewListChanged(GetAllViews());
			}

			return result;
		}
	}

	public bool TryUpdateViewCamera(int viewId, ViewData viewData)
	{
		var value = new NativeViewApi.ViewData(viewData.ViewMatrix, viewData.Projection,
			viewData.PerspectiveDistance, viewData.ClipRect);
		return NativeViewApi.TryUpdateViewCamera(viewId, value);
	}

	public double GetPerspectiveDistance() => NativeViewApi.GetPerspectiveDistance();

	public void ActivateView(int viewId) => NativeViewApi.ActivateView(viewId);

	public nint GetCurrentViewState() => NativeViewApi.CreateCurrentView();

	public void RestoreViewState(nint handle) => NativeViewApi.RestoreAndDeleteView(handle);

	private void OnViewEvent(in UnmanagedSpan<NativeViewApi.ViewEntry> views) =>
		InvokeViewListChanged(views.ToArray(v => v.Unmarshal()));

	/// <summary>
	/// Handler exceptions are logged here instead of escaping, which matters when this runs inside
	/// the native callback from OnViewEvent.
	/// </summary>
	private void InvokeViewListChanged(ViewEntry[] viewEntries)
	{
		try
		{
			ViewListChanged?.Invoke(this, new ViewChangeEventArgs(viewEntries));
		}
		catch (Exception exception)
		{
			_logger.LogException(exception);
		}
	}

	/// <summary>
	/// Clears the native callback by passing null, whatever the value of disposing.
	/// </summary>
	protected override void Dispose(bool disposing) => NativeViewApi.SetCallback(null);
}
