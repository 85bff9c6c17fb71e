namespace Eltador.Cad.Views;

/// <summary>
/// The view is not clipped by a section plane.
/// </summary>
public sealed record NoSectionPlane : SectionPlane;
