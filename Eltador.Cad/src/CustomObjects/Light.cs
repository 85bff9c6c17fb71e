namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light placed as a custom object. Lengths are in meters; each shape is a derived record.
/// </summary>
public abstract record Light : CustomObject
{
}
