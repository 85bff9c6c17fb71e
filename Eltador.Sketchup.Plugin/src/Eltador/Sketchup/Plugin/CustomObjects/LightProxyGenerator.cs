/*
 * Builds small triangle meshes used as proxy shapes for lights: a cone, a cone split into separate
 * wedges, an icosahedral sphere, a cylinder and a disk. Each comes back as a shared vertex array
 * plus an index array with three indices per triangle. ToVertexBuffer expands such a pair into one
 * vertex per index for consumers that want unindexed triangles. The remaining helpers turn a
 * luminous intensity and a cone angle into a proxy length and radius, clamped to MinLength and
 * MinRadius.
 */
using System;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.CustomObjects
{
	public readonly struct CombinedVertexIndexBuffer
	{
		public dvec3[] Vertices { get; init; }
		public int[] Indices { get; init; }

		/// <summary>
		/// Expands to one vertex per index, so every three consecutive output vertices form a
		/// triangle; a 4-segment cone yields 12 vertices from its 5 stored ones.
		/// </summary>
		public dvec3[] ToVertexBuffer()
		{
			//explicitly cache the Vertices; 
			//otherwise the compiler can't deduce that Vertices can't escape into another thread
			var vertices = Vertices;
			return Array.ConvertAll(Indices, i => vertices[i]);
		}
	}

	public static class LightProxyGenerator
	{
		private const double MinRadius = 1;
		private const double MinLength = 2;

		/// <summary>
		/// Apex at the origin, rim circle of the given radius in the plane z = length, so the cone
		/// opens along +Z with no base cap. Triangle s is (apex, s+1, next rim vertex), and the
		/// modulo wraps the last one: with 4 segments, s = 3 gives (0, 4, 1).
		/// </summary>
		public static CombinedVertexIndexBuffer CreateCone(double length, double radius, int segments)
		{
			var vertices = new dvec3[segments + 1];
			var indices = new int[segments * 3];

			vertices[0] = dvec3.Zero;
			for (var s = 0; s < segments; s++)
			{
				var angle = (double) s / segments * Math.PI * 2;
				vertices[s + 1] = new dvec3(Math.Cos(angle) * radius, Math.Sin(angle) * radius, length);

				indices[s * 3] = 0;
				indices[s * 3 + 1] = s + 1;
				indices[s * 3 + 2] = (s + 1) % segments + 1;
			}


			return new CombinedVertexIndexBuffer
			{
				Vertices = vertices,
				Indices = indices
			};
		}

		/// <summary>
		/// Unlike CreateCone, each triangle gets its own two rim vertices, and triangle s spans
		/// angles 2s·π/segments to (2s+1)·π/segments, so wedges alternate with equally wide gaps;
		/// with 4 segments they cover 0–45°, 90–135°, 180–225° and 270–315°.
		/// </summary>
		public static CombinedVertexIndexBuffer CreateConeSegments(double length, double radius, int segments)
		{
			var vertices = new dvec3[2 * segments + 1];
			var indices = new int[segments * 3];

			vertices[0] = dvec3.Zero;
			for (var s = 0; s < segments; s++)
			{
				var angle1 = 2 * s * Math.PI / segments;
				var angle2 = (2 * s + 1) * Math.PI / segments;
				// Odd wedges are scaled by 0.75 as whole vectors, shortening both their radius and
				// their reach along Z; with length 10 an odd wedge's rim lies at z = 7.5.
				var extraLength = s % 2 == 0 ? 1 : 0.75f;
				vertices[2 * s + 1] = new dvec3(Math.Cos(angle1) * radius, Math.Sin(angle1) * radius, length) * extraLength;
				vertices[2 * s + 2] = new dvec3(Math.Cos(angle2) * radius, Math.Sin(angle2) * radius, length) * extraLength;

				indices[s * 3] = 0;
				indices[s * 3 + 1] = 2 * s + 1;
				indices[s * 3 + 2] = 2 * s + 2;
			}

			return new CombinedVertexIndexBuffer
			{
				Vertices = vertices,
				Indices = indices
			};
		}

		/// <summary>
		/// Produces a regular icosahedron from (0, ±x, ±z) and its cyclic permutations, with z =
		/// φ·x and φ = (1+√5)/2. Each vertex lies x·√(1+φ²) from the origin, and 1+φ² = (5+√5)/2,
		/// so dividing radius by circumradiusFactor puts every vertex exactly at radius; radius 1
		/// gives x ≈ 0.526 and z ≈ 0.851.
		/// </summary>
		public static CombinedVertexIndexBuffer CreateSphere(double radius)
		{
			var circumradiusFactor = Math.Sqrt((5 + Math.Sqrt(5)) / 2);
			var x = radius / circumradiusFactor;
			var z = (Math.Sqrt(5) + 1) / 2 * x;

			var vertices = new[]
			{
				new dvec3(0, x, z), new dvec3(0, x, -z), new dvec3(0, -x, z), new dvec3(0, -x, -z),
				new dvec3(x, z, 0), new dvec3(x, -z, 0), new dvec3(-x, z, 0), new dvec3(-x, -z, 0),
				new dvec3(z, 0, x), new dvec3(-z, 0, x), new dvec3(z, 0, -x), new dvec3(-z, 0, -x)
			};

			// Twenty triangles of three indices each, 60 entries in all.
			var indices = new[]
			{
				0, 2, 8, 0, 8, 4, 0, 4, 6, 0, 6, 9, 0, 9, 2,
				2, 5, 8, 8, 5, 10, 8, 10, 4, 4, 10, 1, 4, 1, 6,
				6, 1, 11, 6, 11, 9, 9, 11, 7, 9, 7, 2, 2, 7, 5,
				3, 5, 7, 3, 7, 11, 3, 11, 1, 3, 1, 10, 3, 10, 5
			};

			return new CombinedVertexIndexBuffer
			{
				Vertices = vertices,
				Indices = indices
			};
		}

		/// <summary>
		/// Builds a closed cylinder centred on the origin with its axis along Y, from -length/2 to
		/// +length/2. Ring vertices are interleaved, bottom at 2s and top at 2s+1, and the two cap
		/// centres occupy the last two slots. Each segment writes 12 indices: a bottom-cap
		/// triangle, a top-cap triangle and two side triangles forming the quad to the next ring
		/// step.
		/// </summary>
		public static CombinedVertexIndexBuffer CreateCylinder(double length, double radius, int segments)
		{
			double l2 = length / 2;

			var vertices = new dvec3[2 + segments * 2];
			var indices = new int[segments * 12];

			int down = vertices.Length - 2;
			int up = vertices.Length - 1;

			vertices[down] = new dvec3(0, -l2, 0);
			vertices[up] = new dvec3(0, l2, 0);

			for (var s = 0; s < segments; s++)
			{
				var angle = (double) (2 * s) / segments * Math.PI;
				var x = Math.Cos(angle) * radius;
				var z = Math.Sin(angle) * radius;

				int bottom = 2 * s;
				int top = 2 * s + 1;
				// The modulo by down (2·segments) wraps the last segment back to the first pair;
				// with 3 segments, s = 2 gives nextBottom = 6 % 6 = 0 and nextTop = 7 % 6 = 1.
				int nextBottom = (2 * (s + 1)) % down;
				int nextTop = (2 * (s + 1) + 1) % down;

				vertices[bottom] = new dvec3(x, -l2, z);
				vertices[top] = new dvec3(x, l2, z);

				int offset = 12 * s;
				indices[offset + 0] = down;
				indices[offset + 1] = bottom;
				indices[offset + 2] = nextBottom;
				indices[offset + 3] = up;
				indices[offset + 4] = nextTop;
				indices[offset + 5] = top;
				indices[offset + 6] = bottom;
				indices[offset + 7] = top;
				indices[offset + 8] = nextTop;
				indices[offset + 9] = bottom;
				indices[offset + 10] = nextTop;
				indices[offset + 11] = nextBottom;
			}

			return new CombinedVertexIndexBuffer
			{
				Vertices = vertices,
				Indices = indices
			};
		}

		/// <summary>
		/// Builds a flat fan in the XY plane with the centre stored last, at index segments, and
		/// rim vertices at 0..segments-1. Because center equals segments, (i + 1) % center closes
		/// the fan: with 4 segments the last triangle is (4, 3, 0). Zero segments leaves only the
		/// centre vertex and no triangles.
		/// </summary>
		public static CombinedVertexIndexBuffer CreateDisk(double radius, int segments)
		{
			var vertices = new dvec3[1 + segments];
			var indices = new int[segments * 3];

			int center = vertices.Length - 1;
			vertices[center] = new dvec3(0, 0, 0);
			for (var i = 0; i < segments; i++)
			{
				var alpha = (double) (2 * i) / segments * Math.PI;
				var x = Math.Cos(alpha) * radius;
				var y = Math.Sin(alpha) * radius;

				var next = (i + 1) % center;
				vertices[i] = new dvec3(x, y, 0);
				indices[3 * i] = center;
				indices[3 * i + 1] = i;
				indices[3 * i + 2] = next;
			}

			return new CombinedVertexIndexBuffer
			{
				Vertices = vertices,
				Indices = indices
			};
		}

		/// <summary>
		/// Twice the base-10 logarithm: an intensity of 1000 gives 6, 10 gives 2, and 1 gives 0,
		/// which CalculateLengthFromIntensity then raises to MinLength of 2.
		/// </summary>
		public static double GetSize(double luminousIntensity) => Math.Log10(luminousIntensity) * 2;

		public static double CalculateLengthFromIntensity(double luminousIntensity)
			=> LimitLength(GetSize(luminousIntensity));

		/// <summary>
		/// angle is the full opening angle in radians and is halved before the tangent; length 4
		/// with angle π/2 gives 4·tan(π/4) = 4, and any result below 1 is raised to MinRadius.
		/// </summary>
		public static double CalculateConeRadius(double length, double angle)
			=> LimitRadius(length * Math.Tan(angle / 2));

		public static double LimitRadius(double radius) => Math.Max(radius, MinRadius);
		public static double LimitLength(double length) => Math.Max(length, MinLength);
	}
}
