namespace ClippingPlanes
{
	using GlmSharp;
	using Rhino.DocObjects;
	using Rhino.Geometry;

	/// <summary>
	/// Provides extension methods for math conversions.
	/// </summary>
	public static class CoordinateConverter
	{
		/// <summary>
		/// Converts a <see cref="Transform"/>object to a <see cref="mat4"/>.
		/// </summary>
		/// <param name="transform">The transform.</param>
		/// <returns><paramref name="transform"/> divided by its M33 element, with the last element set to 1.</returns>
		public static mat4 ToMat4(this Transform transform)
		{
			// Rhino stores a homogeneous transform, so every element is divided by M33 to make the
			// last element 1 (M33 = 2, M03 = 10 gives a translation of 5). If M33 is zero, the
			// double division yields infinities or NaN rather than throwing.
			double scale = transform.M33;
			// GlmSharp's constructor takes elements column by column, so each group of four reads
			// down a Rhino column (M00, M10, M20, M30 first). The matrix is therefore the same,
			// not transposed. The last element is M33 / M33, written as 1 directly.
			return new mat4(
				(float)(transform.M00 / scale),
				(float)(transform.M10 / scale),
				(float)(transform.M20 / scale),
				(float)(transform.M30 / scale),
				(float)(transform.M01 / scale),
				(float)(transform.M11 / scale),
				(float)(transform.M21 / scale),
				(float)(transform.M31 / scale),
				(float)(transform.M02 / scale),
				(float)(transform.M12 / scale),
				(float)(transform.M22 / scale),
				(float)(transform.M32 / scale),
				(float)(transform.M03 / scale),
				(float)(transform.M13 / scale),
				(float)(transform.M23 / scale),
				1f);
		}

		/// <summary>
		/// Converts a <see cref="Point3f"/> object to a <see cref="vec3"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns><paramref name="point"/> as a <see cref="vec3"/>.</returns>
		public static vec3 ToVec3(this Point3f point)
		{
			return new vec3(point.X, point.Y, point.Z);
		}

		/// <summary>
		/// Converts a <see cref="Point3d"/> object to a <see cref="vec3"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns><paramref name="point"/> as a <see cref="vec3"/>.</returns>
		public static vec3 ToVec3(this Point3d point)
		{
			// Narrowing to float keeps about 7 significant digits, so coordinates far from the
			// origin lose fine detail.
			return new vec3((float)point.X, (float)point.Y, (float)point.Z);
		}

		/// <summary>
		/// Converts a <see cref="Vector3f"/> object to a <see cref="vec3"/>.
		/// </summary>
		/// <param name="vector">The vector.</param>
		/// <returns><paramref name="vector"/> as a <see cref="vec3"/>.</returns>
		public static vec3 ToVec3(this Vector3f vector)
		{
			return new vec3(vector.X, vector.Y, vector.Z);
		}

		/// <summary>
		/// Converts a <see cref="Vector3d"/> object to a <see cref="vec3"/>.
		/// </summary>
		/// <param name="vector">The vector.</param>
		/// <returns><paramref name="vector"/> as a <see cref="vec3"/>.</returns>
		public static vec3 ToVec3(this Vector3d vector)
		{
			return new vec3((float)vector.X, (float)vector.Y, (float)vector.Z);
		}

		/// <summary>
		/// Converts a <see cref="Point2f"/> object to a <see cref="vec2"/>.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns><paramref name="point"/> as a <see cref="vec2"/>.</returns>
		public static vec2 ToVec2(this Point2f point)
		{
			return new vec2(point.X, point.Y);
		}
	}
}
