namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// The content of an exported model definition: geometry, a light, an asset and so on. Each kind
/// of content derives from this record.
/// </summary>
public abstract record ExportedModelContent;
