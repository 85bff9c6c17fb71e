/*
 * Declares listing, lookup, creation, renaming, activation and camera updates for views keyed by
 * integer id, with the Try methods returning their data through out parameters.
 * GetCurrentViewState returns a native-sized handle of exactly the type that RestoreViewState
 * accepts.
 */
using System;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api;

public interface IViewApi : IDisposable
{
    event EventHandler<Models.ViewChangeEventArgs>? ViewListChanged;
    Models.ViewEntry[] GetAllViews();
    bool TryGetViewData(int viewId, out Models.ViewData viewData);
    bool TryGetHeliodonForView(int viewId, out Models.Heliodon heliodon);

    void CreateView(string name, Models.ViewData viewData);
    bool TryRenameView(int viewId, string name);
    double GetPerspectiveDistance();

    void ActivateView(int viewId);

    nint GetCurrentViewState();
    void RestoreViewState(nint handle);
    bool TryUpdateViewCamera(int viewId, Models.ViewData viewData);
}
