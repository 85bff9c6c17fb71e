/*
 * Immutable bundle of one element's geometry, object attributes and parametric options string,
 * each set only through an object initializer.
 */
namespace Eltador.Rhino.Plugin.Assets;

using global::Rhino.Geometry;

public class InstanceDefinitionContent
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "Object intializer")]
    public GeometryBase Geometry { get; init; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "Object intializer")]
    public global::Rhino.DocObjects.ObjectAttributes Attributes { get; init; }

    public string ParametricOptionsData { get; init; }
}
