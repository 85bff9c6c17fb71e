/*
 * Immutable pairing of a CAD view with its favorite and linked flags, used as the value of each
 * selectable item in the batch rendering list.
 */
using Eltador.Cad.Views;

namespace Eltador.Gui.Screenshot
{
    public class RenderSceneViewModel
    {
        public RenderSceneViewModel(ICadView scene, bool isFavorite, bool isLinked)
        {
            Scene = scene;
            IsFavorite = isFavorite;
            IsLinked = isLinked;
        }

        /// <summary>
        /// Read through from Scene on every access, so it follows renames of the underlying view.
        /// </summary>
        public string Name => Scene.Name;

        public ICadView Scene { get; }

        public bool IsFavorite { get; }

        public bool IsLinked { get; }
    }
}
