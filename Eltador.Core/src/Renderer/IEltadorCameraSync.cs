using System.ComponentModel;

using Eltador.BasicTypes;

using GlmSharp;

namespace Eltador.Renderer
{
    /// <summary>
    /// If you wish to create a new projection residing on a host-side camera then you may wish to overwrite camera
    /// properties stemming from Eltador itself. You can do so by calling the TrySetOverwritten methods. For overwritten
    /// properties - such as the field of view (FOV) - Eltador will use your values rather than its own implementation.
    /// Ensure to call ResetCameraSync during your own code to reset Eltador to full control.
    /// </summary>
    public interface IEltadorCameraSync
        : INotifyPropertyChanged
    {
        FieldOfView? OverwrittenFieldOfView { get; }

        bool? OverwrittenTwoPointPerspective { get; }

        vec4? OverwrittenOrthographicWindow { get; }

        /// <summary>
        /// Null means the projection mode is not overwritten.
        /// </summary>
        ProjectionModes? GetOverwrittenProjectionMode();

        void ResetCameraSync();

        /// <summary>
        /// Pass null to clear this override. A false result means the value was not applied.
        /// </summary>
        bool TrySetOverwrittenFieldOfView(FieldOfView? fov);

        bool TrySetOverwrittenTwoPointPerspective(bool? twoPointPerspective);

        bool TrySetOverwrittenOrthographicWindow(vec4? orthographicWindow);
    }
}
