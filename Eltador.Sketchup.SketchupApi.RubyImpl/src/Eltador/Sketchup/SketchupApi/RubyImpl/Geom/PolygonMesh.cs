/*
 * Moves mesh data between .NET arrays and Ruby's Geom::PolygonMesh. The static constructor
 * installs Ruby helpers that flatten a mesh's points, polygon indices, normals or UVs into one
 * flat array. Each getter then makes a single Ruby call and regroups the values, narrowing doubles
 * to floats. ToRuby goes the other way, building a new mesh from vertices and triangle index
 * triples.
 */
using System;
using System.Collections.Generic;

using Eltador.Ruby;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Geom;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom
{
	internal class PolygonMesh : RubyInstance, IPolygonMesh
	{
		private static readonly RubyId IdPoints = "point_values";
		private static readonly RubyId IdPolygons = "polygon_values";
		private static readonly RubyId IdNormals = "normal_values";
		private static readonly RubyId IdUvs = "uv_values";
		private static readonly RubyId IdAddPoint = "add_point";
		private static readonly RubyId IdAddPolygon = "add_polygon";

		private static readonly RubyValue PolygonMeshClass;
		private static readonly RubyValue ThisClass =
			RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Geom"), "PolygonMesh");

		static PolygonMesh()
		{
			// The helpers are defined once, before any getter runs; PolygonMeshClass is read only
			// after this eval has created Eltador::PolygonMesh.
			RubyApi.Do.rb_eval_string(
@"
module Eltador
	class PolygonMesh
		def self.point_values(mesh)
			mesh.points.flat_map { |p| p.to_a }
		end
		def self.polygon_values(mesh)
			mesh.polygons.flat_map { |p| p }
		end
		def self.normal_values(mesh)
		    (0...mesh.count_points).flat_map { |i| mesh.normal_at(i + 1).to_a }
		end
		def self.uv_values(mesh, front)
			mesh.uvs(front).flat_map { |p| p.to_a }
		end
	end
end
");
			var eltador = RubyApi.Do.rb_define_module("Eltador");
			PolygonMeshClass = RubyApi.Do.rb_const_get(eltador, "PolygonMesh");
		}

		public PolygonMesh(RubyValue value) : base(value)
		{

		}

		public vec3[] GetPoints()
		{
			var pointValues = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, PolygonMeshClass, IdPoints, Value);

			// Integer division: a flat array of 9 values gives 3 points, and any values past a
			// multiple of three are ignored.
			var length = pointValues.Length / 3;
			var points = new vec3[length];

			for (var i = 0; i < length; i++)
			{
				points[i] = (vec3)new dvec3(
					(double)pointValues[i * 3 + 0],
					(double)pointValues[i * 3 + 1],
					(double)pointValues[i * 3 + 2]);
			}

			return points;
		}

		public int[] GetPolygons()
		{
			var values = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, PolygonMeshClass, IdPolygons, Value);

			// Polygon boundaries are not kept, so every index of every polygon lands in one array.
			// Ruby indices are 1-based and may be negative; the sign is dropped and one
			// subtracted, so -3 and 3 both become 2.
			return Array.ConvertAll(values, index =>
			{
				var indexSigned = (int)index;
				return Math.Abs(indexSigned) - 1;
			});
		}

		public vec3[] GetNormals()
		{
			// The helper calls normal_at(i + 1) for each 0-based point index i, so the result has
			// one normal per point, in point order.
			var normalValues = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, PolygonMeshClass, IdNormals, Value);

			var length = normalValues.Length / 3;
			var normals = new vec3[length];

			for (var i = 0; i < length; i++)
			{
				normals[i] = (vec3)new dvec3(
					(double)normalValues[i * 3 + 0],
					(double)normalValues[i * 3 + 1],
					(double)normalValues[i * 3 + 2]);
			}

			return normals;
		}

		public vec2[] GetUvs(bool front)
		{
			var uvValues = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, PolygonMeshClass, IdUvs, Value, (RubyValue)front);

			var length = uvValues.Length / 3;
			var uvs = new vec2[length];

			for (var i = 0; i < length; i++)
			{
				// Each UV arrives as three values, and the third divides the first two: (2, 4, 2)
				// gives (1, 2).
				var normalizer = (double)uvValues[i * 3 + 2];

				uvs[i] = (vec2)new dvec2(
					(double)uvValues[i * 3 + 0] / normalizer,
					(double)uvValues[i * 3 + 1] / normalizer);
			}

			return uvs;
		}

		public static RubyValue ToRuby(dvec3[] vertices, int[] triangleIndices)
		{
			// A length of 7 is rejected before any Ruby object is created.
			if (triangleIndices.Length % 3 != 0)
			{
				throw new ArgumentException("must contain 3n indices", nameof(triangleIndices));
			}

			var mesh = RubyApi.rb_funcallv(RubyApi.Do, ThisClass, "new",
				vertices.Length,
				triangleIndices.Length / 3);

			// Keys are vertex array positions and values are the indices add_point returned, so
			// each triangle refers to the mesh by Ruby's index rather than its 0-based position; a
			// triangle index with no vertex throws KeyNotFoundException at the lookup.
			var pointIndices = new Dictionary<int, RubyValue>();

			for (var i = 0; i < vertices.Length; i++)
			{
				var vertex = vertices[i];
				var pointIndex = RubyApi.rb_funcallv(RubyApi.Do, mesh, IdAddPoint, Point3D.ToRuby(vertex));
				pointIndices.Add(i, pointIndex);
			}

			for (var i = 0; i < triangleIndices.Length; i += 3)
			{
				var first = pointIndices[triangleIndices[i]];
				var second = pointIndices[triangleIndices[i + 1]];
				var third = pointIndices[triangleIndices[i + 2]];
				RubyApi.rb_funcallv(RubyApi.Do, mesh, IdAddPolygon, first, second, third);
			}

			return mesh;
		}
	}
}
