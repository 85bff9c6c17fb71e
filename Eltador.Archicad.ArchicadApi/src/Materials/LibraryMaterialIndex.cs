namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Index of a material (surface attribute) of the project's library.
/// </summary>
public sealed record LibraryMaterialIndex : MaterialIndex;
