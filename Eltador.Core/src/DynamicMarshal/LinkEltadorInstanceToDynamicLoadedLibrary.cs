using Eltador.RendererApi;
using Unity;

namespace Eltador.DynamicMarshal
{
    /// <summary>
    /// Lets the renderer instance decide when the dynamically bound renderer library is loaded:
    /// the library is loaded (and its path reported) when the instance starts using it, and
    /// released when the instance lets go of it.
    /// </summary>
    public class LinkEltadorInstanceToDynamicLoadedLibrary
    {
        private readonly IDynamicLoadedLibrary _library;

        [InjectionConstructor]
        public LinkEltadorInstanceToDynamicLoadedLibrary(IEltadorInstance eltadorInstance, IDynamicLoadedLibrary library)
        {
            _library = library;
            eltadorInstance.OnLibraryUsageChanged += OnLibraryUsageChanged;
        }

        public LinkEltadorInstanceToDynamicLoadedLibrary(IEltadorInstance eltadorInstance, IEltadorApiNative nativeApi)
            : this(eltadorInstance, (IDynamicLoadedLibrary)nativeApi)
        {
        }

        private void OnLibraryUsageChanged(object sender, LibraryUsageChangeEventArgs e)
        {
            if (e.IsUsed)
            {
                _library.Load();
                e.FilePath = _library.FilePath;
            }
            else
            {
                _library.Unload();
            }
        }
    }
}
