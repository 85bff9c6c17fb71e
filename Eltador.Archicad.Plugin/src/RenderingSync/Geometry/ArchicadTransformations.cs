using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using GlmSharp;
using System;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    /// <summary>
    /// Class to handle transformations. The top level coordinate system in Archicad is right handed with +Z being up.
    /// The world coordinate system is also right handed but +Y is up. Hence we need world transformation matrix to transform between the two.
    /// </summary>
    public static class ArchicadTransformations
    {
        /// <summary>
        /// Columns map host X to world X, host Y to world -Z and host Z to world Y, so host +Z up
        /// becomes world +Y up and the right-handed system keeps its handedness.
        /// </summary>
        public static dmat3 WorldRotation { get; } = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);
        // We do not need a translation in our world transformation. The objects translation is done at a different step.
        public static dmat4 WorldTransformation { get; } = new dmat4(WorldRotation);
        /// <summary>
        /// A pure rotation, so this inverse equals the transpose and maps world coordinates back to
        /// host coordinates.
        /// </summary>
        public static dmat4 InverseWorldTransformation { get; } = WorldTransformation.Inverse;

        /// <summary>
        /// Flips the local X axis. Applied before rotation, so the mirror stays in the element's
        /// own frame.
        /// </summary>
        public static dmat4 ReflectedElementTransformation { get; } = dmat4.Scale(-1, 1, 1);

        /// <summary>
        /// Inverse of ArchicadToWorldGraph for transforms built from an angle, scaling and an
        /// optional mirror.
        /// </summary>
        public static ArchicadTransform EltadorToArchicad(dmat4 eltadorTransform)
        {
            // Only the translation column is turned back into host coordinates. Rotation and
            // scaling are read from the world matrix directly.
            dvec3 transformPosition = (InverseWorldTransformation * eltadorTransform.Column3).xyz;
            // A negative determinant means an odd number of axis flips, which is reported as
            // mirrored.
            bool elementIsReflected = eltadorTransform.Determinant < 0;
            // The X-flip negates the first column, so the arguments of Atan2 change sign to
            // recover the same angle. For example, an unmirrored 90 degree rotation gives m00 = 0
            // and m02 = -1, so Atan2(1, 0) = pi/2.
            double angle = elementIsReflected ? Math.Atan2(eltadorTransform.m02, -eltadorTransform.m00) : Math.Atan2(-eltadorTransform.m02, eltadorTransform.m00);
            // World column 2 is the host Y axis and world column 1 is the host Z axis, so they are
            // swapped back into host order. Signs are lost, so a negative scale shows up only
            // through the mirror flag.
            dvec3 scaling = new dvec3(eltadorTransform.Column0.xyz.Length,
                eltadorTransform.Column2.xyz.Length,
                eltadorTransform.Column1.xyz.Length);
            return new ArchicadTransform(transformPosition, angle, scaling, elementIsReflected);
        }

        /// <summary>
        /// Builds the world matrix. The point is first turned from world into host axes, scaled,
        /// mirrored, rotated about host Z and translated. The result is expressed in host axes
        /// because the translation stays in host coordinates.
        /// </summary>
        public static dmat4 ArchicadToWorldGraph(ArchicadTransform archicadTransform)
        {
            var refelctedElementTransform = archicadTransform.IsMirrored ? ReflectedElementTransformation : dmat4.Identity;
            var translation = dmat4.Translate(archicadTransform.Position);
            var rotation = RotateAroundArchicadUpAxis(archicadTransform);
            var scaling = dmat4.Scale(archicadTransform.ScalingFactor);
            // Read right to left, this applies InverseWorldTransformation first and translation
            // last. Reordering changes the result, and EltadorToArchicad depends on this order.
            return translation * rotation * refelctedElementTransform * scaling * InverseWorldTransformation;
        }
        private static dmat4 RotateAroundArchicadUpAxis(ArchicadTransform archicadTransform)
        {
            return dmat4.RotateZ(archicadTransform.Angle);
        }
    }
}
