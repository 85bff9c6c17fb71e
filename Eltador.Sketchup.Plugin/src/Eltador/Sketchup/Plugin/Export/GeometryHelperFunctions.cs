/*
 * Returns a copy of an exported face with its points and normals moved by a matrix, keeping all
 * other record fields.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.ExtensionMethods;
using GlmSharp;
using System;

namespace Eltador.Sketchup.Plugin.Export
{
	public static class GeometryHelperFunctions
	{
		public static ExportedFace CreateTransformed(ExportedFace face, dmat4 transformation)
		{
			// Points use w = 1 so translation applies, and normals use w = 0 so only rotation and
			// scale affect them. Results narrow to float vectors.
			var points = Array.ConvertAll(face.Points, p => (vec3)(transformation * new dvec4(p, 1)).xyz);
			var normals = face.Normals != null ? Array.ConvertAll(face.Normals, n => (vec3)(transformation * new dvec4(n, 0)).xyz) : null;

			static int[] RevertFaceWindingOrder(int[] indices)
			{
				var result = new int[indices.Length];
				for (var i = 2; i < indices.Length; i += 3)
				{
					result[i - 2] = indices[i - 2];
					result[i - 1] = indices[i];
					result[i] = indices[i - 1];
				}

				return result;
			}

			// When IsMirrored reports true, each triangle's last two indices swap, e.g. (0, 1, 2)
			// becomes (0, 2, 1), which reverses the winding.
			var triangleIndices = transformation.IsMirrored() ? RevertFaceWindingOrder(face.TriangleIndices) : face.TriangleIndices;

			return face with
			{
				Points = points,
				Normals = normals,
				TriangleIndices = triangleIndices
			};
		}
	}
}
