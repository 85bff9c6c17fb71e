/*
 * Defines the typed material id, whose values 0, -1 and -2 are reserved as named markers, and a
 * decal that pairs a material with a position.
 */
using System.Runtime.InteropServices;

namespace Eltador.Cad.FlatWorld;

[StructLayout(LayoutKind.Sequential)]
public record struct FlatWorldMaterialId(int Value)
{
	public static FlatWorldMaterialId NoMaterialAssigned   => new(0);
	public static FlatWorldMaterialId HideThisSideOfFace   => new(-1);
	public static FlatWorldMaterialId UseParentMaterial    => new(-2);

	public static implicit operator int(FlatWorldMaterialId id) => id.Value;
}

public class FlatWorldDecal
{
	public required FlatWorldMaterialId               Material { get; init; }
	public required ExportedWorld.DecalPosition       Position { get; init; }
}
