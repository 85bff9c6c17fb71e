/*
 * Works out where to place a size indicator model relative to the camera.
 * GetSizeIndicatorTransformation keeps only the pitch of the camera orientation. It rotates an
 * x-axis offset of the user-defined distance by that pitch and builds a transformation matrix from
 * the rotation and the position. GetDistanceFromOrigin turns a distance into an offset past the
 * asset's horizontal corners, with half the indicator model's width added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A;
using GlmSharp;

namespace Eltador.AssetEditing.Common
{
    public static class SizeIndicatorHelper
    {
        public static mat4 GetSizeIndicatorTransformation(float userDefinedDistance, quat cameraOrientation)
        {
            var q = GetHorizontalOrientation(cameraOrientation);
            var position = q * new vec3(userDefinedDistance, 0f, 0f);
            return TransformationHelper.CreateTransformationMatrix(q, position);
        }

        private static quat GetHorizontalOrientation(quat q)
        {
            // Only the pitch output is read, and the other two angles are rebuilt as zero, so the
            // rotation has a single Euler component.
            TransformationHelper.ToEulerAngles((dquat) q, out var pitch, out _, out _);
            return (quat) TransformationHelper.FromEulerAngles(pitch, 0, 0);
        }

        private static float GetDistanceFromOrigin(float distance, vec3 assetExtent, quat inverseCameraRotation)
        {
            var vec = GetBoundingCornerVectors(assetExtent);
            var cameraRotation = inverseCameraRotation.Inverse;
            var list = vec.Select(x => cameraRotation * x);
            // The sign of distance picks the side: positive looks for the furthest positive x,
            // while zero or negative looks for the furthest negative x. Because the search starts
            // at 0, the result never falls on the other side of the origin.
            var num = Math.Sign(distance) > 0 ? 1 : -1;
            var largestDistance = 0f;
            foreach (var item in list)
            {
                largestDistance = num < 0
                    ? Math.Min(
                        largestDistance,
                        item.x)
                    : Math.Max(
                        largestDistance,
                        item.x);
            }

            // Example: extent x=4, z=2, identity rotation and distance 1. The largest corner x is
            // 2, then half the model width is added, then 1 is added.
            largestDistance += num * AssetModelLoader.SizeIndicatorModelWidth / 2f;
            return largestDistance + distance;
        }

        /// <summary>
        /// Only the x and z extents are used, giving the four corners of the footprint centred on
        /// the origin at height zero.
        /// </summary>
        private static List<vec3> GetBoundingCornerVectors(vec3 assetExtent)
        {
            var num1 = assetExtent.x / 2f;
            var num2 = assetExtent.z / 2f;
            return new List<vec3>
            {
                new vec3(num1, 0, num2),
                new vec3(num1, 0, -num2),
                new vec3(-num1, 0, num2),
                new vec3(-num1, 0, -num2)
            };
        }
    }
}
