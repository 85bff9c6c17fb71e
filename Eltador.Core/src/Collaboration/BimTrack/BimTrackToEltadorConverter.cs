using System;
using Eltador.BimTrack.Integration.DTOs;
using GlmSharp;

namespace Eltador.Collaboration.BimTrack
{
    /// <summary>
    /// Converts between tracker and renderer coordinates. Tracker Y and Z are swapped, and Z is
    /// negated after the project transform.
    /// </summary>
    public static class BimTrackToEltadorConverter
    {
        private static readonly vec4 AxisConversionVector = new vec4(1f, 1f, -1f, 1f);

        /// <summary>
        /// Shared by all callers. While it is unset, every conversion uses the identity matrix.
        /// </summary>
        private static IBimTrackIssueTransformationProvider _transformationProvider = null;

        public static void SetProjectspecificTransformationProvider(IBimTrackIssueTransformationProvider transformationProvider)
        {
            _transformationProvider = transformationProvider;
        }
        
        public static BimTrackViewport ConvertToBimTrackViewport(Viewpoint dto, BimTrackIssue owner)
        {
            return new BimTrackViewport(dto, owner);
        }

        /// <summary>
        /// Packs the id into the first eight bytes of a Guid and leaves the rest zero. For example,
        /// 1 becomes 00000001-0000-0000-0000-000000000000. GuidToId reads the same bytes back.
        /// </summary>
        public static Guid IdToGuid(long value)
        {
            var guidBytes = new byte[16];
            BitConverter.GetBytes(value).CopyTo(guidBytes, 0);
            return new Guid(guidBytes);
        }

        public static long GuidToId(Guid guid)
        {
            // Only the first eight bytes are read, so the remaining bytes of the Guid are ignored.
            return BitConverter.ToInt64(guid.ToByteArray(), 0);
        }
        
        /// <summary>
        /// Creates a position and rotation for the Eltador Engine from BIMTrack Position, Direction, and Up vectors.
        /// </summary>
        public static (vec3 Position, quat Rotation) ToEltadorTransform(Point3D position, Point3D direction, Point3D up)
        {
            vec3 p = Point3DToVec3(position);
            vec3 u = Direction3DToVec3(up);
            vec3 d = -Direction3DToVec3(direction);
            return (p, (quat)Calculator.ForwardUpRotation(u, d));
        }
        
        /// <summary>
        /// Creates BIMTrack direction and up Point3Ds from an Eltador quaternion.
        /// </summary>
        /// <returns>A tuple of 2 Point3D with BIMTrack representations of direction and up.</returns>
        public static (Point3D direction, Point3D up) QuatToPoint3Ds(quat q)
        {
            vec3 forward = Calculator.ForwardFromQuat(q);
            vec3 upward = -Calculator.UpFromQuat(q);
            return (Vec3ToDirection3D(upward), Vec3ToDirection3D(forward));
        }

        /// <summary>
        /// Transforms a BIMTrack point to Eltador coordinates
        /// using the full project transformation.
        /// </summary>
        public static vec3 Point3DToVec3(Point3D point)
        {
            return TransformToEltador(new vec4(ToVec3(point), 1f));
        }
        
        /// <summary>
        /// A w of 0 keeps the project translation from being applied to directions.
        /// </summary>
        private static vec3 Direction3DToVec3(Point3D point)
        {
            return TransformToEltador(new vec4(ToVec3(point), 0f));
        }

        private static vec3 TransformToEltador(vec4 vector)
        {
            // The transform is fetched on every call, so the project that is active at call time
            // decides the result.
            var model = _transformationProvider?.GetTransformationFromActiveProject() ?? mat4.Identity;
            return (model * vector * AxisConversionVector).xyz;
        }        
        
        /// <summary>
        /// Transforms an Eltador coordinate (3D point)
        /// to BIMTrack coordinates.
        /// </summary>
        public static Point3D Vec3ToPoint3D(vec3 vector)
        {
            return TransformToBimtrack(new vec4(vector, 1f));
        }

        private static Point3D Vec3ToDirection3D(vec3 vector)
        {
            return TransformToBimtrack(new vec4(vector, 0f));
        }

        private static Point3D TransformToBimtrack(vec4 vector)
        {
            // This mirrors TransformToEltador in reverse order: it undoes the Z flip first and
            // then applies the inverse model matrix. Keep the two methods in step.
            vector *= AxisConversionVector;
            var inverseModel = _transformationProvider?.GetTransformationFromActiveProject().Inverse ?? mat4.Identity;
            return ToPoint3D(inverseModel * vector);
        }

        private static vec3 ToVec3(this Point3D point)
        {
            // Tracker Y and Z are swapped here, and missing components read as 0.
            return new vec3((float) point.X.GetValueOrDefault(),
                (float) point.Z.GetValueOrDefault(), (float) point.Y.GetValueOrDefault());
        }

        private static Point3D ToPoint3D(this vec4 vector)
        {
            return new Point3D {X = vector.x, Y = vector.z, Z = vector.y};
        }
    }
}
