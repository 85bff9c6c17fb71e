/*
 * Wraps a Ruby mesh value and reads or builds its geometry through the interpreter. The static
 * constructor resolves method symbols, evaluates a Ruby string and then takes a constant from a
 * module as the helper each getter calls, passing the wrapped Value. Each getter regroups the
 * helper's flat array into vec3 or vec2 elements. CreateMesh works the other way: it adds points
 * to a new Ruby mesh, then adds triangles that refer to the Ruby values returned for those points.
 */
using System;
using System.Collections.Generic;
using GlmSharp;

// ReSharper disable InconsistentNaming

namespace RubyBindings
{
	internal class MeshObject : ILayerBase, IMesh
	{
		private static readonly RubyId m_rb_sym_get_points;
		private static readonly RubyId m_rb_sym_get_faces;
		private static readonly RubyId m_rb_sym_normals;
		private static readonly RubyId m_rb_sym_get_uvs;
		private static readonly RubyId m_rb_sym_add_point;
		private static readonly RubyId m_rb_sym_add_triangle;
		private static readonly RubyValue m_rb_cls_array;
		private static readonly RubyValue m_rb_cls_mesh;

		static MeshObject()
		{
			m_rb_sym_get_points = (RubyId)StringTable.GetString(6832);
			m_rb_sym_get_faces = (RubyId)StringTable.GetString(6857);
			m_rb_sym_normals = (RubyId)StringTable.GetString(6886);
			m_rb_sym_get_uvs = (RubyId)StringTable.GetString(6913);
			m_rb_sym_add_point = (RubyId)StringTable.GetString(6932);
			m_rb_sym_add_triangle = (RubyId)StringTable.GetString(6951);
			m_rb_cls_mesh = RubyApi.Interpreter.rb_const_get(RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(6547)), (RubyId)StringTable.GetString(6974));
			RubyApi.Interpreter.rb_eval_string(StringTable.GetString(6997));

			var rbModule = RubyApi.Interpreter.rb_define_module(StringTable.GetString(529));
			m_rb_cls_array = RubyApi.Interpreter.rb_const_get(rbModule, (RubyId)StringTable.GetString(6974));
		}

		public MeshObject(RubyValue value) : base(value) { }

		public vec3[] GetPoints()
		{
			var points = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_array, m_rb_sym_get_points, Value);
			// Integer division groups the flat array in triples, so one or two trailing values are
			// dropped.
			var result = new vec3[points.Length / 3];
			for (var i = 0; i < result.Length; i++)
			{
				result[i] = new vec3((float)(double)points[3 * i], (float)(double)points[3 * i + 1], (float)(double)points[3 * i + 2]);
			}

			return result;
		}

		public int[] GetPolygons()
		{
			var indices = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_array, m_rb_sym_get_faces, Value);
			// Takes the absolute value and subtracts one, so a Ruby index of 3 or -3 both become
			// 2.
			return Array.ConvertAll(indices, x => Math.Abs((int)(long)x) - 1);
		}

		public vec3[] GetNormals()
		{
			var normals = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_array, m_rb_sym_normals, Value);
			var result = new vec3[normals.Length / 3];
			for (var i = 0; i < result.Length; i++)
			{
				result[i] = new vec3((float)(double)normals[3 * i], (float)(double)normals[3 * i + 1], (float)(double)normals[3 * i + 2]);
			}

			return result;
		}

		public vec2[] GetUvs(bool front)
		{
			var uvs = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_array, m_rb_sym_get_uvs, Value, (RubyValue)front);
			// Each UV arrives as three values and is divided by its third, so (0.5, 1.0, 2.0)
			// becomes (0.25, 0.5).
			var result = new vec2[uvs.Length / 3];
			for (var i = 0; i < result.Length; i++)
			{
				var denominator = (double) uvs[3 * i + 2];
				result[i] = new vec2((float)((double)uvs[3 * i] / denominator), (float)((double)uvs[3 * i + 1] / denominator));
			}

			return result;
		}

		public static RubyValue CreateMesh(vec3[] points, int[] indices)
		{
			// Indices are read as consecutive triangles, so their count must be a multiple of
			// three.
			if (indices.Length % 3 != 0)
			{
				throw new ArgumentException(StringTable.GetString(6754), StringTable.GetString(6801));
			}

			// The Ruby mesh gets the point count and triangle count up front; for example, 6
			// indices give 2 triangles.
			var rbGroup = RubyApi.CallMethod(RubyApi.Interpreter, m_rb_cls_mesh, (RubyId)StringTable.GetString(245), (RubyValue)points.Length, (RubyValue)(indices.Length / 3));

			// Maps each C# point index to the Ruby value returned when that point was added,
			// because the triangles below are added by those values rather than by index.
			var rbPoints = new Dictionary<int, RubyValue>();
			for (int i = 0; i < points.Length; i++)
			{
				var rbPoint = points[i];
				var pt = RubyApi.CallMethod(RubyApi.Interpreter, rbGroup, m_rb_sym_add_point, VectorConverter.ToRubyPoint(rbPoint));
				rbPoints.Add(i, pt);
			}

			for (int i = 0; i < indices.Length; i += 3)
			{
				// An index with no added point makes the dictionary lookup throw
				// KeyNotFoundException before this triangle is added.
				var args = new[] { rbPoints[indices[i]], rbPoints[indices[i+1]], rbPoints[indices[i+2]] };
				RubyApi.CallMethod(RubyApi.Interpreter, rbGroup, m_rb_sym_add_triangle, args[0], args[1], args[2]);
			}

			return rbGroup;
		}
	}
}
