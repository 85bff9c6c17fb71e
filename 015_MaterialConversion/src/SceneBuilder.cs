/*
 * Builds a renderer scene hierarchy from meshes and scene nodes, and converts water material
 * settings to and from renderer parameters. LookupMap turns each mesh's subparts into definitions
 * centered on their bounding-box middle. ResolveItems then wraps each node in an instance holding
 * one material instance per subpart definition of its mesh, so LookupMap's result must exist
 * first. CreateItem supplies the root instance carrying the scene scale and axis transform.
 * Centering writes the shifted points back into each mesh's own point array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
#pragma warning disable 1591

namespace MaterialConversion
{
	public class SceneBuilder : IElementResolver
	{
		public SceneInstance CreateItem()
		{
			return new SceneInstance
			{
				Id = IValue.SpecialRootInstance,
				IsLayerVisible = true,
				IsVisible = true,
				Transformation = CoordinateSystem.ToSceneTransform,
				Material = IValue.Empty,
				Definition = CreateRootDefinition()
			};
		}

		/// <summary>
		/// ToDictionary throws on duplicate mesh ids. After this runs, each subpart's points are
		/// already centered, so a second call yields zero translations.
		/// </summary>
		public IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> LookupMap(IReadOnlyCollection<MeshObject> meshes)
		{
			return meshes.ToDictionary((MeshObject mesh) => mesh.Id, (MeshObject mesh) => CreateSubpartDefinitions(mesh));
		}

		public IReadOnlyCollection<SceneInstance> ResolveItems(IReadOnlyCollection<SceneNode> nodes, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> lookup)
		{
			// The indexer throws KeyNotFoundException when a node's TessellationId was not among
			// the meshes given to LookupMap.
			return nodes.Select((SceneNode node) => ResolveItem(node, lookup[node.TessellationId])).ToList();
		}

		/// <summary>
		/// The result chains node instance (node transform) to parent definition to per-subpart
		/// material instances (identity transform) to centered definitions to geometry content.
		/// </summary>
		public SceneInstance ResolveItem(SceneNode node, IReadOnlyList<ObjectDefinition> definitions)
		{
			IReadOnlyList<SceneInstance> instances = BuildItems(node.Id, node.MaterialIds, definitions);
			ObjectDefinition parentDefinition = CreateParentDefinition(node, instances);
			return CreateLeafInstance(node, parentDefinition);
		}

		public IReadOnlyList<SceneInstance> BuildItems(VgsId objectId, VgsId[] materialIds, IReadOnlyList<ObjectDefinition> definitions)
		{
			// The Select index pairs definition i with material slot i.
			return definitions.Select((ObjectDefinition definition, int index) => CreateMaterialInstance(objectId, materialIds, index, definition)).ToList();
		}

		internal static ObjectDefinition CreateRootDefinition()
		{
			return new ObjectDefinition
			{
				Id = IValue.SpecialRootDefinition
			};
		}

		internal static IReadOnlyList<ObjectDefinition> CreateSubpartDefinitions(MeshObject mesh)
		{
			return mesh.Subparts.Select((MeshPart part, int index) => CreateSubpartDefinition(mesh.Id, part, index)).ToList();
		}

		internal static ObjectDefinition CreateSubpartDefinition(VgsId meshId, MeshPart part, int index)
		{
			// CenterPoints must run before BuildGeometry so the converted points are already
			// relative to the center.
			ObjectKey key = new ObjectKey(meshId, index);
			dvec3 center = CenterPoints(part);
			MeshGeometry geometry = BuildGeometry(key, part);
			ObjectDefinition contentDefinition = CreateContentDefinition(key, geometry);
			return CreateCenteredDefinition(key, center, contentDefinition);
		}

		internal static dvec3 CenterPoints(MeshPart part)
		{
			// An empty part returns zero and leaves its points untouched.
			if (part.Points.Length == 0)
			{
				return dvec3.Zero;
			}
			dvec3 min = dvec3.MaxValue;
			dvec3 max = dvec3.MinValue;
			for (int i = 0; i < part.Points.Length; i++)
			{
				min = dvec3.Min(min, part.Points[i]);
				max = dvec3.Max(max, part.Points[i]);
			}
			// With min (0,0,0) and max (4,2,6) the center is (2,1,3), and point (4,2,6) becomes
			// (2,1,3).
			dvec3 center = (min + max) / 2.0;
			for (int j = 0; j < part.Points.Length; j++)
			{
				part.Points[j] -= center;
			}
			return center;
		}

		private static ObjectDefinition CreateCenteredDefinition(ObjectKey key, dvec3 center, ObjectDefinition contentDefinition)
		{
			ObjectHandle handle = new ObjectHandle(key);
			// Translating by the center moves the centered geometry back to its original place, so
			// the final position is unchanged.
			SceneInstance contentInstance = new SceneInstance
			{
				Id = new IValue(handle),
				IsVisible = true,
				IsLayerVisible = true,
				Transformation = dmat4.Translate(center),
				Material = IValue.Empty,
				Definition = contentDefinition
			};
			return new ObjectDefinition
			{
				Id = new IValue(handle),
				SubInstances = new SceneInstance[1] { contentInstance }
			};
		}

		internal static MeshGeometry BuildGeometry(ObjectKey key, MeshPart part)
		{
			int[] indices = MeshConversion.ToIndices(part.Triangles);
			vec3[] normals = MeshConversion.ToVec3(part.Normals);
			vec3[] points = MeshConversion.ToVec3(part.Points);
			dvec2[] sourceUvs = part.Uvs;
			// Null or empty source UVs give a face without UVs.
			vec2[] uvs = ((sourceUvs != null && sourceUvs.Length != 0) ? MeshConversion.ToVec2(part.Uvs) : null);
			if (HasMismatchedUvs(uvs, points))
			{
				uvs = null;
			}
			FixNormalOrientation(normals, points, indices);
			MeshFace face = new MeshFace
			{
				Id = new IValue(key),
				IsLayerVisible = true,
				IsVisible = true,
				Points = points,
				TriangleIndices = indices,
				Normals = normals,
				UvsFront = uvs,
				MaterialBack = IValue.Empty,
				MaterialFront = IValue.Empty
			};
			return new MeshGeometry
			{
				Faces = new MeshFace[1] { face }
			};
		}

		/// <summary>
		/// Returns true only when UVs exist and their count differs from the point count; such UVs
		/// are then dropped rather than passed on.
		/// </summary>
		private static bool HasMismatchedUvs(IReadOnlyCollection<vec2> uvs, IReadOnlyCollection<vec3> points)
		{
			if (uvs != null && uvs.Count > 0)
			{
				return uvs.Count != points.Count;
			}
			return false;
		}

		/// <summary>
		/// For each triangle, any vertex normal pointing against the face normal is negated.
		/// Indices are read in groups of three. A vertex shared by several triangles may be flipped
		/// more than once, and later triangles see the already flipped value.
		/// </summary>
		internal static void FixNormalOrientation(vec3[] normals, vec3[] points, int[] indices)
		{
			for (int i = 0; i < indices.Length; i += 3)
			{
				int first = indices[i];
				int second = indices[i + 1];
				int third = indices[i + 2];
				vec3 normal1 = normals[first];
				vec3 normal2 = normals[second];
				vec3 normal3 = normals[third];
				vec3 point1 = points[first];
				vec3 point2 = points[second];
				vec3 point3 = points[third];
				// This cross product equals (p2 - p1) × (p3 - p1), the right-hand normal of the
				// winding p1, p2, p3.
				vec3 faceNormal = vec3.Cross(point2 - point3, point3 - point1);
				normals[first] *= ((vec3.Dot(faceNormal, normal1) < 0f) ? new vec3(-1f) : new vec3(1f));
				normals[second] *= ((vec3.Dot(faceNormal, normal2) < 0f) ? new vec3(-1f) : new vec3(1f));
				normals[third] *= ((vec3.Dot(faceNormal, normal3) < 0f) ? new vec3(-1f) : new vec3(1f));
			}
		}

		internal static ObjectDefinition CreateContentDefinition(ObjectKey key, MeshGeometry geometry)
		{
			return new ObjectDefinition
			{
				Id = new IValue(key),
				Content = (ContentModel)geometry
			};
		}

		internal static SceneInstance CreateMaterialInstance(VgsId objectId, VgsId[] materialIds, int index, ObjectDefinition definition)
		{
			return CreateMaterialInstanceCore(objectId, materialIds, index, definition);
		}

		internal static SceneInstance CreateMaterialInstanceCore(VgsId objectId, VgsId[] materialIds, int index, ObjectDefinition definition)
		{
			// Subparts past the last material reuse the last one: materials [A, B] and subparts 0,
			// 1, 2 give A, B, B. An empty array gives -1, meaning no material.
			int materialIndex = Math.Min(materialIds.Length - 1, index);
			return new SceneInstance
			{
				Id = new IValue(new ObjectKey(objectId, index)),
				IsLayerVisible = true,
				IsVisible = true,
				Transformation = dmat4.Identity,
				Material = ((materialIndex != -1) ? new IValue(materialIds[materialIndex]) : IValue.Empty),
				Definition = definition
			};
		}

		internal static ObjectDefinition CreateParentDefinition(SceneNode node, IReadOnlyList<SceneInstance> instances)
		{
			return new ObjectDefinition
			{
				Id = new IValue(node.Id),
				SubInstances = instances?.ToArray() ?? new SceneInstance[0]
			};
		}

		internal static SceneInstance CreateLeafInstance(SceneNode node, ObjectDefinition definition)
		{
			// Placement comes only from the node's transform; the material stays empty so each
			// child's own material applies.
			return new SceneInstance
			{
				Id = new IValue(node.Id),
				IsLayerVisible = true,
				IsVisible = true,
				Material = IValue.Empty,
				Transformation = node.Transform,
				Definition = definition
			};
		}
	}
	public static class CoordinateSystem
	{
		private const double UnitsPerMeter = 1000.0;

		public const double MetersPerUnit = 0.001;

		public static readonly dvec3 UpAxis = dvec3.UnitZ;

		/// <summary>
		/// The columns map source X to X, source Y to -Z and source Z to Y.
		/// </summary>
		public static readonly dmat3 ToSceneAxes = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

		private static readonly dmat3 WorldRotation = new dmat3(dvec3.UnitY, -dvec3.UnitX, dvec3.UnitZ);

		/// <summary>
		/// This scales by 0.001 after the axis swap. FromSceneTransform inverts it with the
		/// transpose, which is the inverse of this orthonormal matrix, and a scale of 1000; the
		/// uniform scale commutes with the rotation, so the order is harmless.
		/// </summary>
		public static readonly dmat4 ToSceneTransform = dmat4.Scale(0.001) * new dmat4(ToSceneAxes);

		private static readonly dmat4 FromSceneTransform = dmat4.Scale(1000.0) * new dmat4(ToSceneAxes.Transposed);

		/// <summary>
		/// Converts scene coordinates back to source units, then applies the extra WorldRotation.
		/// </summary>
		public static readonly dmat4 SceneToWorldTransform = new dmat4(WorldRotation) * FromSceneTransform;
	}
	public static class WaterSettingsConverter
	{
		/// <summary>
		/// Wind is stored as intensity and angle and converted here to an x/y vector. The color
		/// comes from the color parameter, not from the definition, and each channel passes through
		/// ByteConverter.FromByte.
		/// </summary>
		public static WaterParams ToWaterParams(MaterialDefinition definition, System.Windows.Media.Color color)
		{
			dvec2 windDirection = VectorMath.PolarToCartesian(definition.WindIntensity, (double)definition.WindDirectionAngle);
			return new WaterParams
			{
				WaveHeight = definition.WaveHeight,
				WaveScale = definition.WaveScale,
				CausticsIntensity = definition.CausticsIntensity,
				WaterColorR = ByteConverter.FromByte((float)color.R),
				WaterColorG = ByteConverter.FromByte((float)color.G),
				WaterColorB = ByteConverter.FromByte((float)color.B),
				OverrideWindDirection = definition.OverrideWindSettings,
				WindDirectionX = (float)windDirection.x,
				WindDirectionY = (float)windDirection.y
			};
		}

		/// <summary>
		/// This reverses ToWaterParams: the wind vector goes back to intensity and angle, and the
		/// color is taken from the parameter. The ref parameter lets the assignments reach the
		/// caller's variable even if MaterialDefinition is a value type.
		/// </summary>
		public static void ApplyWaterParams(ref MaterialDefinition definition, WaterParams waterParams, System.Windows.Media.Color color)
		{
			definition.WaveHeight = waterParams.WaveHeight;
			definition.WaveScale = waterParams.WaveScale;
			definition.CausticsIntensity = waterParams.CausticsIntensity;
			definition.WaterColor = color;
			definition.OverrideWindSettings = waterParams.OverrideWindDirection;
			(double, double) polar = VectorMath.CartesianToPolar(waterParams.WindDirectionX, waterParams.WindDirectionY);
			var (intensity, angle) = polar;
			definition.WindIntensity = (float)intensity;
			definition.WindDirectionAngle = (float)angle;
		}
	}
}
