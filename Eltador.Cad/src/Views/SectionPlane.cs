namespace Eltador.Cad.Views;

/// <summary>
/// The section plane of a view: none, or one explicit plane. Compared by value.
/// </summary>
public abstract record SectionPlane;
