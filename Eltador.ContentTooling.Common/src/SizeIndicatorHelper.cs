using Eltador.Renderer;
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace Eltador.ContentTooling.Common
{
    public static class SizeIndicatorHelper
    {
        /// <summary>
        /// Calculate the transformation for the size indicator.
        /// It is positioned on the up center and follows the camera orientation.
        /// This is the final transformation used.
        /// </summary>
        /// <param name="userDefinedDistance">Distance set by the user via a slider.</param>
        /// <param name="cameraOrientation">The camera orientation.</param>
        /// <returns>Transformation matrix for the size indicator.</returns>
        public static mat4 GetSizeIndicatorTransformation(float userDefinedDistance, quat cameraOrientation)
        {
            // Only the heading is kept, so the indicator stays level. It sits userDefinedDistance
            // along its rotated local X axis; a negative distance places it on the opposite side.
            var cameraOrientationOnGroundPlane = GetCameraOrientationOnGroundPlane(cameraOrientation);
            var cameraOrientationOnGroundPlaneDirection = cameraOrientationOnGroundPlane * new vec3(userDefinedDistance, 0, 0);
            return Calculator.GetTransformationFromRotationAndTranslation(cameraOrientationOnGroundPlane, cameraOrientationOnGroundPlaneDirection);
        }

        /// <summary>
        /// Calculate the orientation of the camera on the ground plane ignoring
        /// pitch and roll.
        /// </summary>
        /// <param name="cameraOrientation">The camera orientation.</param>
        /// <returns>The orientation of the camera on the ground plane.</returns>
        private static quat GetCameraOrientationOnGroundPlane(quat cameraOrientation)
        {
            // Pitch and roll are discarded.
            Calculator.ExtractEulerAngles((dquat)cameraOrientation, out var heading, out _, out _);
            return (quat)Calculator.FromEulerAngles(heading, 0, 0);
        }

        /// <summary>
        /// Farthest bounding-box corner along the ground-plane X axis, plus half the indicator
        /// width, plus the distance. A zero distance has Math.Sign 0 and is treated as negative.
        /// Example: a box 4 wide along X with zero heading and distance 1 gives 2 + width/2 + 1.
        /// </summary>
        private static float GetSizeIndicatorDistanceOnGroundPlane(float userDefinedDistance, vec3 boundingBox, quat groundPlaneOrientation)
        {
            // Get direction vector of size indicator model in camera space; align it with camera; determine largest value along x axis
            List<vec3> bbPoints = GetBoundingBoxOnGroundPlane(boundingBox);
            var groundPlaneInverseOrientation = groundPlaneOrientation.Inverse;
            var bbSquareInCameraSpace = bbPoints.Select(x => groundPlaneInverseOrientation * x);

            int sign = Math.Sign(userDefinedDistance) > 0 ? 1 : -1;
            float biggestSquareComponent = 0;
            foreach (var item in bbSquareInCameraSpace)
            {
                biggestSquareComponent = sign < 0 ?
                    Math.Min(biggestSquareComponent, item.x) :
                    Math.Max(biggestSquareComponent, item.x);
            }
            biggestSquareComponent += sign * ContentToolingAssetLoader.SizeIndicatorModelWidth / 2f;

            return biggestSquareComponent + userDefinedDistance;
        }

        private static List<vec3> GetBoundingBoxOnGroundPlane(vec3 boundingBox)
        {
            // Half extents of a box centered on the origin; height is ignored.
            float x = boundingBox.x / 2;
            float z = boundingBox.z / 2;

            return new List<vec3>
            {
                new vec3(x, 0, z),
                new vec3(x, 0, -z),
                new vec3(-x, 0, z),
                new vec3(-x, 0, -z)
            };
        }
    }
}
