/*
 * View name, camera and sun position, each optional and nullable.
 */
namespace Eltador.Cad.Views
{
    public sealed class ViewProperties
    {
        public string? Name { get; init; }
        public Camera? Camera { get; init; }
        public SunPosition? SunPosition { get; init; }
    }
}
