using System.Linq;
using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.SceneManagement
{
    /// <summary>
    /// The other half of SketchupViews: the pages observer that keeps the views in step with the
    /// scenes (pages) of the current document.
    /// </summary>
    public partial class SketchupViews
    {
        /// <inheritdoc />
        public void OnElementAdded(IPages pages, IPage page)
        {
            if (IsIgnored(page) || _allViews.ContainsKey(page))
            {
                return;
            }

            var view = _viewFactory.CreateView(_currentDocument, page);
            _allViews[page] = view;
            ViewAdded?.Invoke(this, new ViewAddedEventArgs { View = view });
        }

        /// <inheritdoc />
        public void OnElementRemoved(IPages pages, IPage page)
        {
            if (_allViews.Remove(page, out var view))
            {
                ViewRemoved?.Invoke(this, new ViewRemovedEventArgs { View = view });
            }
        }

        /// <summary>
        /// A renamed page keeps its view; the view takes the new name.
        /// </summary>
        public void OnContentsModified(IPages pages)
        {
            foreach (var page in pages.ToArray().Where(_allViews.ContainsKey))
            {
                var view = _allViews[page];
                var oldName = view.Name;
                if (oldName != page.Name)
                {
                    view.Name = page.Name;
                    ViewChanged?.Invoke(this, new ViewChangedEventArgs { View = view, OldName = oldName });
                }
            }
        }
    }
}
