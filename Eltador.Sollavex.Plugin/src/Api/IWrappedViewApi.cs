using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;

using System;

namespace Eltador.Sollavex.Plugin.Api
{
    public interface IWrappedViewApi
    {
        event EventHandler<ViewChangeEventArgs> ViewListChanged;
        ViewEntry[] GetAllViews();
        bool TryGetViewData(int viewId, out ViewData viewData);
        /// <summary>
        /// Wraps TryGetHeliodon; the value returned when it fails is decided by the implementation.
        /// </summary>
        SollavexHeliodon GetHeliodonForView(int viewId);
        void CreateView(string name, ViewData viewData);
        bool TryRenameView(int viewId, string viewName);
        double GetPerspectiveDistance();
        void ActivateView(int viewId);
        /// <summary>
        /// Creates a view with a copy of the current view's contents and properties.
        /// </summary>
        IntPtr GetCurrentViewState();
        /// <summary>
        /// Restores a view to the provided state without applying it.
        /// </summary>
        void RestoreViewState(IntPtr handle);

        /// <summary>
        /// Returns false when the view could not be updated.
        /// </summary>
        bool TryUpdateViewCamera(int viewId, ViewData viewData);
    }
}
