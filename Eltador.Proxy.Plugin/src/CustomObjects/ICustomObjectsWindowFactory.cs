/*
 * Declares how a window for a given custom objects view model is opened.
 */
namespace Eltador.Proxy.Plugin.CustomObjects
{
    public interface ICustomObjectsWindowFactory
    {
        void Open(CustomObjectsViewModel viewModel);
    }
}
