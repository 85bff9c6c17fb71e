using System;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Geometry;

public static class ArchicadTransformations
{
    /// <summary>
    /// In Archicad +Z is up and +Y points north.
    /// In Eltador +Y is up; Archicad's +Y becomes -Z.
    /// </summary>
    public static dmat3 WorldRotation { get; } =
        new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

    /// <summary>
    /// The rotation is widened to a 4x4 with no translation, so it maps directions and points alike
    /// about the origin.
    /// </summary>
    public static dmat4 WorldTransformation { get; } =
        new dmat4(WorldRotation);

    public static dmat4 InverseWorldTransformation { get; } =
        WorldTransformation.Inverse;

    /// <summary>
    /// Reflection along the X axis, applied to mirrored elements.
    /// </summary>
    public static dmat4 ReflectedElementTransformation { get; } =
        dmat4.Scale(-1, 1, 1);

    /// <summary>
    /// Converts an Eltador world transformation matrix into an Archicad transform.
    /// </summary>
    public static ArchicadTransform EltadorToArchicad(dmat4 eltadorTransform)
    {
        // Column3 holds the translation; mapping it back through the inverse rotation gives the
        // position in Archicad axes.
        dvec3 position = (InverseWorldTransformation * eltadorTransform.Column3).xyz;

        // A negative determinant means an odd number of reflections, which is how a mirrored
        // element shows up in the matrix.
        bool mirror = eltadorTransform.Determinant < 0;

        // With the reflection folded in, the sign of the X column flips, so the atan2 arguments
        // are negated to recover the same angle.
        double angle = mirror
            ? Math.Atan2(eltadorTransform.m02, -eltadorTransform.m00) // mirrored: rotation combined with reflection
            : Math.Atan2(-eltadorTransform.m02, eltadorTransform.m00);// rotation only

        // Columns 2 and 1 are swapped because Eltador Z carries Archicad Y and Eltador Y carries
        // Archicad Z.
        dvec3 scalingFactor = new(eltadorTransform.Column0.xyz.Length, eltadorTransform.Column2.xyz.Length, eltadorTransform.Column1.xyz.Length);
        return new ArchicadTransform(position, angle, scalingFactor, mirror);
    }

    /// <summary>
    /// Builds a world transformation matrix from an Archicad transform.
    /// </summary>
    public static dmat4 ArchicadToWorldGraph(ArchicadTransform archicadTransform)
    {
        dmat4 reflection = archicadTransform.IsMirrored
            ? ReflectedElementTransformation
            : dmat4.Identity;

        dmat4 translation = dmat4.Translate(archicadTransform.Position);
        dmat4 rotation = RotateAroundArchicadUpAxis(archicadTransform);
        dmat4 scaling = dmat4.Scale(archicadTransform.ScalingFactor);
        // Read right to left: map into Archicad axes, scale, reflect, rotate about Z, then
        // translate. Reordering changes the result once scaling is non-uniform or the element is
        // mirrored.
        return translation * rotation * reflection * scaling * InverseWorldTransformation;
    }

    /// <summary>
    /// Archicad's world space uses +Z pointing upwards.
    /// The angle represents a rotation about the Z axis only.
    /// </summary>
    private static dmat4 RotateAroundArchicadUpAxis(ArchicadTransform archicadTransform) =>
        dmat4.RotateZ(archicadTransform.Angle);
}
