/*
 * Extension method that maps each projection mode to its localized display name from the
 * view-management resources.
 */
using Eltador.BasicTypes;
using Eltador.Localization;
using Mode = Eltador.BasicTypes.ProjectionModes;

namespace Eltador.Gui.Extensions {
    public static class ProjectionModesExtension {
        public static string GetModeName(this Mode projectionMode) {
            switch (projectionMode) {
                case Mode.PERSPECTIVE:
                    return Localization.ViewManagement.ProjectionModeNames_Perspective;
                case Mode.TWO_POINT:
                    return Localization.ViewManagement.ProjectionModeNames_TwoPoint;
                case Mode.ORTHOGRAPHIC:
                    return Localization.ViewManagement.ProjectionModeNames_Orthographic;
                default:
                    // Any value other than the three named modes, such as an undefined integer
                    // cast to the enum, throws ArgumentOutOfRangeException instead of returning a
                    // fallback name.
                    throw new System.ArgumentOutOfRangeException(nameof(projectionMode), projectionMode, null);
            }
        }
    }
}
