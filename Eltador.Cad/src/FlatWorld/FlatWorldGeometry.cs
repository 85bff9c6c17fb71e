/*
 * Defines a model content made of faces, where each face is a mesh of points and triangle indices
 * with optional normals and per-side UVs, plus front and back materials and decals. It is a
 * record, so it can be copied with a with expression.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Cad.ExportedWorld;
using GlmSharp;


namespace Eltador.Cad.FlatWorld;

public record FlatWorldGeometry : ExportedModelContent
{
	public FlatWorldGeometry()
	{
	}

	/// <summary>
	/// SetsRequiredMembers lets this copy constructor, which with expressions use, satisfy the
	/// required Faces. The Faces array is shared by reference, not cloned.
	/// </summary>
	[SetsRequiredMembers]
	protected FlatWorldGeometry(FlatWorldGeometry original)
		: base(original)
	{
		Faces                 = original.Faces;
		BillboardConfiguration = original.BillboardConfiguration;
	}

	public required FlatWorldFace[] Faces { get; init; }

	public ExportedWorld.BillboardConfiguration BillboardConfiguration { get; init; }
}

public class FlatWorldFace
{
	public required vec3[]                     Points         { get; init; }
	public          vec3[]?                    Normals        { get; init; }
	public required int[]                      TriangleIndices { get; init; }
	public          vec2[]?                    UvsFront       { get; init; }
	public          vec2[]?                    UvsBack        { get; init; }
	public          FlatWorldMaterialId        MaterialFront  { get; init; } = FlatWorldMaterialId.NoMaterialAssigned;
	public          FlatWorldMaterialId        MaterialBack   { get; init; } = FlatWorldMaterialId.NoMaterialAssigned;
	public          FlatWorldDecal[]           Decals         { get; init; } = [];
}
