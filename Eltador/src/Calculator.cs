using System;
using GlmSharp;

namespace Eltador;

public static class Calculator
{
    /// <summary>
    /// Source: https://en.wikipedia.org/wiki/Solid_angle#Cone,_spherical_cap,_hemisphere
    /// </summary>
    /// <param name="rad">The angle of the cone in radian.</param>
    /// <returns>The solid angle in steradians.</returns>
    public static double SteradiantOfAngle(double rad)
    {
        // Full cone angle in, half angle used. For example, pi gives 2pi(1 - cos(pi/2)) = 2pi, a
        // hemisphere.
        var steradiant = 2 * Math.PI * (1 - Math.Cos(rad / 2));
        return steradiant;
    }
    
    public static double DegreeToRadian(double deg)
    {
        return deg / 180.0 * Math.PI;
    }
    
    public static double RadianToDegree(double rad)
    {
        return rad / Math.PI * 180.0;
    }

    /// <inheritdoc cref="NormalizeValue"/>
    public static double NormalizeDegree(double deg)
    {
        return NormalizeValue(deg, 360.0);
    }
    
    /// <inheritdoc cref="NormalizeValue"/>
    public static double NormalizeRadian(double rad)
    {
        return NormalizeValue(rad, 2 * Math.PI);
    }

    /// <summary>
    /// Generically normalizes a value of an arbitrary unit in relation to the modulo value of 0-<paramref name="bound"/>.
    /// </summary>
    private static double NormalizeValue(double value, double bound)
    {
        //note that in C#, the % operator overload performs truncated division, which fails for negative integers/floats
        // ie.
        // -1 % 360 = -1 instead of 359, which is the required result for backwards angles
        var normalized = value % bound;
        // Shifts a negative remainder into [0, bound). For example, -30 % 360 = -30, which becomes
        // 330.
        if (normalized < 0)
        {
            normalized += bound;
        }

        return normalized;
    }
    
    public static dquat ForwardUpRotation(dvec3 forward, dvec3 up)
    {
        var rightVec = dvec3.Cross(forward, up);
        // The columns are right, forward and up, so the local X axis is right, Y is forward and Z
        // is up. The inputs are expected to be orthonormal.
        return dquat.FromMat3(new dmat3(rightVec, forward, up));
    }

    public static vec3 ForwardFromQuat(quat q)
    {
        var mat3 = q.ToMat3;
        return mat3.Column1;
    }

    public static vec3 UpFromQuat(quat q)
    {
        var mat3 = q.ToMat3;
        return mat3.Column2;
    }

    public static dquat RotateQuat(dquat q, dmat3 rotation)
    {
        // Rotates only the vector part and keeps w, which preserves the rotation angle and changes
        // its axis.
        return new dquat(rotation * new dvec3(q.x, q.y, q.z), q.w);
    }

    /// <summary>
    /// Based on Euler angles convention y-x-z or "universal telescope".
    /// Note: It's a bit counter intuitive since the X axis is our right and Z is up. In other words, the transformations are done with the following names:
    /// - yaw is roll
    /// - pitch and yaw swapped around (pitch is around the new yaw)
    /// - roll is yaw (see above first point)
    /// </summary>
    public static void ExtractEulerAngles(
        dquat q,
        out double yaw,
        out double pitch,
        out double roll,
        double epsilon = 1e-12)
    {
        // calculate initial forward vector after rotations
        var forward = q.ToMat3;
        var right = forward.Column0;
        // The sign of forward.y flips the horizontal length so that pitch covers the full circle.
        var side = (forward.Column1.y < 0 ? -1 : 1);
        var up = -forward.Column2;

        pitch = Math.Atan2(up.y, Math.Sqrt(up.x * up.x + up.z * up.z) * side);

        // handle gimbal lock
        if (Math.Abs(Math.Abs(pitch) - Math.PI / 2) < epsilon)
        {
            yaw = Math.Atan2(-right.z, right.x);
        }
        else
        {
            yaw = Math.Atan2(-up.x * side, -up.z * side);

        }

        // remove pitch and yaw from the initial quaternion to get the roll
        var remove_pitch_yaw =
                  dquat.FromAxisAngle(-pitch, dvec3.UnitX)
                * dquat.FromAxisAngle(-yaw, dvec3.UnitY)
                * q;

        var reduced = remove_pitch_yaw.ToMat3;
        var reduced_right = reduced.Column0;
        roll = Math.Atan2(reduced_right.y, reduced_right.x);
    }
    
    public static dquat FromEulerAngles(double yaw, double pitch, double roll)
    {
        return dquat.FromAxisAngle(yaw, dvec3.UnitY) *
               dquat.FromAxisAngle(pitch, dvec3.UnitX) *
               dquat.FromAxisAngle(roll, dvec3.UnitZ);
    }
    
    public static dquat RemoveRoll(dquat q, out double removedAbsoluteRollAngle, double epsilon = 1e-8)
    {
        // This is the X column of the rotation matrix projected onto XY, and its angle is the roll
        // about Z.
        var horVec = new dvec2(q.w * q.w - q.x * q.x + q.y * q.y - q.z * q.z, 2 * (q.x * q.y + q.w * q.z));
        // If that projection is almost zero, the roll is undefined and q is returned unchanged
        // with 0 roll.
        if (horVec.LengthSqr < epsilon * epsilon)
        {
            removedAbsoluteRollAngle = 0;
            return q;
        }

        removedAbsoluteRollAngle = Math.Abs(horVec.Angle);
        return q * dquat.FromAxisAngle(-horVec.Angle, dvec3.UnitZ);
    }
    
    public static dquat RemoveRoll(dquat q, double epsilon = 1e-8)
    {
        return RemoveRoll(q, out _, epsilon);
    }

    public static bool IsRectangle(
        dvec3 point1,
        dvec3 point2,
        dvec3 point3,
        dvec3 point4,
        double tolerance = 0.01)
    {
        // Points are taken in order 1-2-3-4 around the quad. Opposite edges must match, and one
        // corner must be square.
        var v1 = point4 - point1;
        var v2 = point3 - point2;
        var v3 = point2 - point1;
        var v4 = point3 - point4;
        
        if (!IsOrthogonal(v1, v3))
        {
            return false;
        }
        
        if (!dvec3.ApproxEqual(v1, v2, tolerance))
        {
            return false;
        }
        
        if (!dvec3.ApproxEqual(v3, v4, tolerance))
        {
            return false;
        }

        return true;
    }

    public static bool IsOrthogonal(dvec3 v1, dvec3 v2)
    {
        // Compares the cosine of the angle with the tolerance. A zero-length vector gives NaN,
        // which is not orthogonal.
        return ApproxEqual(dvec3.Dot(v1, v2) / (v1.Length * v2.Length), 0);
    }

    private static bool ApproxEqual(double lhs, double rhs, double tolerance = 0.01f)
    {
        return lhs >= rhs - tolerance && lhs <= rhs + tolerance;
    }

    /// <summary>
    /// Creates a rotation matrix for a given angle
    /// </summary>
    /// <param name="angle">Angle to create the rotation matrix for</param>
    /// <returns>3x3 rotation matrix which rotates a vector by the desired angle</returns>
    public static dmat3 GetRotationMatrixFromAngle(double angle)
    {
        var cosine = Math.Cos(angle);
        var sinus = Math.Sin(angle);
        // A rotation about Z by angle. The arguments are column-major, so the first column is
        // (cos, sin, 0).
        return new dmat3(cosine, sinus, 0, -sinus, cosine, 0, 0, 0, 1);
    }

    /// <summary>
    /// Returns a vector which is guaranteed to be not parallel to <paramref name="vec"/> which means that cross product of non-zero vec and output vector don't return zero vector.
    /// </summary>
    public static dvec3 GetNonParallelVector(dvec3 vec)
    {
        // Picks the axis along the smallest component of vec, which is the least parallel to vec.
        if (Math.Abs(vec.x) > Math.Abs(vec.y))
        {
            return Math.Abs(vec.y) > Math.Abs(vec.z) ? dvec3.UnitZ : dvec3.UnitY;
        }
        
        return Math.Abs(vec.x) > Math.Abs(vec.z) ? dvec3.UnitZ : dvec3.UnitX;
    }

    public static dmat4 ArbitraryTransformationFromCenterForward(dvec3 center, dvec3 forward)
    {
        // The resulting up is perpendicular to forward, so its rotation about forward is
        // arbitrary.
        var up = dvec3.Cross(GetNonParallelVector(forward), forward);
        return TransformationFromCenterForwardUp(center, forward, up);
    }

    public static dmat4 ArbitraryTransformationFromCenterUp(dvec3 center, dvec3 up)
    {
        var forward = GetNonParallelVector(up);
        var right = dvec3.Cross(up, forward);
        // Right is passed in the forward slot. The frame only needs some vector perpendicular to
        // up.
        return TransformationFromCenterForwardUp(center, right, up);
    }

    public static dmat4 TransformationFromCenterForwardUp(dvec3 center, dvec3 forward, dvec3 up)
    {
        var right = dvec3.Cross(forward, up);
        // Rebuilds up to be exactly perpendicular to forward and right, so the frame is
        // orthonormal.
        up = dvec3.Cross(right, forward);
        return new(
            right.Normalized,
            forward.Normalized,
            up.Normalized,
            center);
    }
    
    public static mat4 GetTransformationFromRotationAndTranslation(quat rotation, vec3 translation)
    {
        var transform = rotation.ToMat4;
        // Translation goes in the last column with w = 1, which means the rotation is applied
        // first and the translation second.
        transform.Column3 = new vec4(translation, 1);
        return transform;
    }

    public static mat3 GetXAxisToUpAxisRotation()
    {
        return new mat3(vec2.UnitY, -vec2.UnitX);
    }
    
    public static mat3 GetZAxisToUpAxisRotation()
    {
        return new mat3(vec3.UnitX, -vec3.UnitZ, vec3.UnitY);
    }

    public static double FovHorizontalToVertical(double angle, double aspectRatio)
    {
        // Aspect ratio is width over height. For example, 90° horizontal at 2:1 gives 2·atan(0.5)
        // ≈ 53.13° vertical.
        return 2.0 * Math.Atan(
                   Math.Tan(
                       angle/2.0)
                   / aspectRatio);
    }

    public static double FovVerticalToHorizontal(double angle, double aspectRatio)
    {
        return 2.0 * Math.Atan(
                   Math.Tan(
                       angle/2.0)
                   * aspectRatio);
    }
}
