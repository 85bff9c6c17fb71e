using GlmSharp;
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

/// <summary>
/// Render and UI data resolved for one path in the tree.
/// </summary>
public class EvaluatedEntityPath
{
	public required string[] PersistentId { get; set; }

	/// <summary>
	/// Used for the objects list in the UI. Each path component is separated by underscore and the object name might have underscores too.
	/// </summary>
	public required string[] SceneHierarchyPath { get; set; }

	/// <summary>
	/// Is -1 if this is not considered as a group in Eltador
	/// </summary>
	public ExportId GroupId { get; set; }

	public dmat4 Transform { get; set; }

	public ExportId FrontMaterial { get; set; }

	public ExportId BackMaterial { get; set; }

	public string? LayerName { get; set; }

	public FamilyClass FamilyClass { get; set; }

	public bool IsReadonly { get; set; }
	
	public required string AssetParametricOptionsData { get; set; }

	/// <summary>
	/// Shared fallback instance with empty ids and hierarchy and an identity transform; setters are
	/// public, so changing it affects every user.
	/// </summary>
	public static EvaluatedEntityPath Default { get; } = new()
	{
		PersistentId = [],
		SceneHierarchyPath = [],
		Transform = dmat4.Identity,
		AssetParametricOptionsData = string.Empty,
	};
};
