/*
 * Opens a viewport preservation scope that ends when the returned object is disposed.
 */
namespace Eltador.Archicad.Plugin.Views.ViewManagement;

public interface IViewStatePreserver
{
    IDisposable BeginViewportPreservationScope();
}
