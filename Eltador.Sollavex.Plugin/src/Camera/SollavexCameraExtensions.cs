/*
 * Decides whether a camera is orthographic and compares two cameras within a fixed tolerance of
 * 1e-4. ApproximatelyEqual checks the position, forward and up vectors, then the projection kind,
 * the view plane and the view plane distance, and returns false at the first mismatch.
 */
using Eltador.ExtensionMethods;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using System;
using SollavexCamera = Eltador.Sollavex.Plugin.Models.SollavexCamera;
using ViewData = Eltador.Sollavex.Plugin.Models.ViewData;

namespace Eltador.Sollavex.Plugin.Camera
{
    public static class SollavexCameraExtensions
    {
        public static bool IsOrthogonal(this SollavexCamera sollavexCamera)
        {
            // The comparison is exact, so only a distance of exactly 0.0 marks an orthographic
            // camera; a distance of 1e-9 counts as perspective.
            return sollavexCamera.ViewPlaneDistance == 0.0;
        }

        public static bool ApproximatelyEqual(this SollavexCamera sollavexCamera, SollavexCamera other)
        {
            if (!sollavexCamera.Position.ApproximatelyEqual(other.Position, 1e-4))
            {
                return false;
            }

            if (!sollavexCamera.Forward.ApproximatelyEqual(other.Forward, 1e-4))
            {
                return false;
            }

            if (!sollavexCamera.Up.ApproximatelyEqual(other.Up, 1e-4))
            {
                return false;
            }

            // Projection kind is compared on its own because the view plane is read differently
            // for each kind.
            if (sollavexCamera.IsOrthogonal() != other.IsOrthogonal())
            {
                return false;
            }

            // The view plane gives an orthographic camera its window and, with its distance, a
            // perspective camera its field of view.
            if (!sollavexCamera.ViewPlane.ApproximatelyEqual(other.ViewPlane, 1e-4))
            {
                return false;
            }

            // For example, distances of 2.00005 and 2.0 differ by 5e-5 and pass, while 2.001 and
            // 2.0 differ by 1e-3 and fail.
            if (Math.Abs(sollavexCamera.ViewPlaneDistance - other.ViewPlaneDistance) > 1e-4)
            {
                return false;
            }

            return true;
        }
    }
}
