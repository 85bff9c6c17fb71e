/*
 * Viewport information that always reports no aspect ratio.
 */
namespace Eltador
{
    public class DummyViewportInformationProvider : ObservableObject, IViewportInformationProvider
    {
        public double? AspectRatio => null;
    }
}
