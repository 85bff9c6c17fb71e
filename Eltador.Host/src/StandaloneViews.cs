using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Host
{
    /// <summary>
    /// There is no CAD to hold views: none exist, none can be made, and the events never fire.
    /// </summary>
    public class StandaloneViews : ICadViews
    {
        public event EventHandler<OpenViewPanelRequestedEventArgs> OpenViewPanelRequested
        {
            add { }
            remove { }
        }

        public event EventHandler<ViewAddedEventArgs> ViewAdded
        {
            add { }
            remove { }
        }

        public event EventHandler<ViewRemovedEventArgs> ViewRemoved
        {
            add { }
            remove { }
        }

        public event EventHandler<ViewChangedEventArgs> ViewChanged
        {
            add { }
            remove { }
        }

        public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState)
        {
            return Task.FromResult(false);
        }

        public Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
        {
            throw new InvalidOperationException("The standalone host has no CAD views.");
        }

        public Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
        {
            return Task.FromResult(new ICadView[0]);
        }

        public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
        {
            throw new NotSupportedException();
        }
    }
}
