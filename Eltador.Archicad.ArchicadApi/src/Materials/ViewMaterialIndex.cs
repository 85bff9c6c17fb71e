namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Index of a material as the exported 3D view numbers it (the polygons' material ids).
/// </summary>
public sealed record ViewMaterialIndex : MaterialIndex;
