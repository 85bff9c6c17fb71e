/*
 * Exposes the Archicad material library through ICadMaterials by running each project-touching
 * operation on the CAD dispatcher, where the private worker checks document access first. Reads go
 * through the material collector, which yields ArchicadMaterial wrappers keyed by library index
 * and name. Writes go through ArchicadMaterialWriter; the wrapper's index is then updated and the
 * stored data is read back. Import differs from the other calls in passing the synchronized event
 * queue to the dispatcher's flushing invoke. Editor and library open requests are forwarded to
 * event subscribers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Localization.Extensions;
using Eltador.Localization;
using Eltador.Threading;
using static Eltador.Archicad.ArchicadApi.Materials.MaterialImportResultExtension;

namespace Eltador.Archicad.Plugin.Materials;

public class ArchicadMaterials : ICadMaterials
{
	private readonly ICadDispatcher _dispatcher;
	private readonly ArchicadMaterialWriter _materialWriter;
	private readonly IArchicadMaterialCollector _materialCollector;
	private readonly ISynchronizedEventQueue _eventQueue;
	private readonly ILogger _logger;

	/// <summary>
	/// The added, removed, changed and selection events are declared but this class never raises
	/// them, which is what this false value reports.
	/// </summary>
	public bool AreMaterialEventsSupported => false;

	public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Factor;

	public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
	public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
	public event EventHandler<MaterialChangedEventArgs> MaterialChanged;
	public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
	public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;
	public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

	public ArchicadMaterials(ICadDispatcher dispatcher, ArchicadMaterialWriter materialWriter, IArchicadMaterialCollector materialCollector, ISynchronizedEventQueue eventQueue, ILogger logger)
	{
		_dispatcher = dispatcher;
		_materialWriter = materialWriter;
		_materialCollector = materialCollector;
		_eventQueue = eventQueue;
		_logger = logger;
	}

	public Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document)
	{
		return _dispatcher.InvokeAsync(() => GetAllMaterials(document), DispatchSource.Internal);
	}

	public Task<(ICadMaterial Material, MaterialImportResult Result)> ImportMaterialAsync(ICadDocument document, string name, Material material)
	{
		return _dispatcher.InvokeAndFlushAsync(_eventQueue, () => ImportMaterial(document, name, material), DispatchSource.Internal);
	}

	public Task<Material> LoadMaterialDataAsync(ArchicadMaterial material)
	{
		return _dispatcher.InvokeAsync(() => LoadMaterialData(material), DispatchSource.Internal);
	}

	public Task<Material> UpdateMaterialAsync(ArchicadMaterial material, Material newData)
	{
		return _dispatcher.InvokeAsync(() => UpdateMaterial(material, newData), DispatchSource.Internal);
	}

	/// <summary>
	/// Returns null when reading throws ArchicadInternalException, which is logged and swallowed;
	/// otherwise ReadMaterial fills material.Data, which is then returned.
	/// </summary>
	private Material? LoadMaterialData(ArchicadMaterial material)
	{
		material.Document.VerifyAccess();
			
		try
		{
			_materialCollector.ReadMaterial(material);
		}
		catch (ArchicadInternalException e)
		{
			_logger.LogException(e, $"Failed to read material {material.Name}.");
			return null;
		}

		return material.Data;
	}

	private ICadMaterial[] GetAllMaterials(ICadDocument document)
	{
		document.VerifyAccess();

		// Each collected entry becomes a wrapper whose identifier pairs its library index with the
		// material's own name.
		return _materialCollector.CollectLibraryMaterials()
			.Select(entry => new ArchicadMaterial(entry.Material, new ArchicadMaterial.Identifier { Index = entry.LibraryMaterialIndex, Name = entry.Material.Name }, document, this))
			.ToArray();
	}

	private (ICadMaterial Material, MaterialImportResult Result) ImportMaterial(ICadDocument document, string name, Material material)
	{
		document.VerifyAccess();

		// The new wrapper starts with only a name; WriteMaterial assigns its library index once
		// Archicad accepts the write.
		var result = new ArchicadMaterial(name, document, this);
		var writeResult = WriteMaterial(result, material);
		return (result, writeResult.Result);
	}

	/// <summary>
	/// Only the read-back material is returned; the import result from WriteMaterial is dropped
	/// here.
	/// </summary>
	private Material UpdateMaterial(ArchicadMaterial cadMaterial, Material material)
	{
		cadMaterial.Document.VerifyAccess();
		return WriteMaterial(cadMaterial, material).Material;
	}

	private (Material Material, MaterialImportResult Result) WriteMaterial(ArchicadMaterial cadMaterial, Material materialData)
	{
		// Fills in a missing name only; the writer separately forces the written Archicad name to
		// cadMaterial.Name.
		materialData.Name ??= cadMaterial.Name;
		var result = _materialWriter.WriteMaterial(cadMaterial.Name, materialData);
			
		// The writer turns its own exceptions into Failed with index -1, so that case reaches the
		// throw branch instead of storing -1 as the index.
		if (result.Result != Archicad.ArchicadApi.Materials.MaterialImportResult.Failed)
			cadMaterial.Id = cadMaterial.Id with { Index = result.Index }; 
		else
		{
			_logger.LogError($"Failed to save material {cadMaterial.Name}.");
			throw new ApplicationException($"Failed to save material {cadMaterial.Name}.");
		}

		// Reading back makes the returned Material reflect what Archicad stored rather than the
		// input; it is null if that read fails.
		return (LoadMaterialData(cadMaterial), result.Result.ToCadMaterialImportResult());
	}

	public Task<string> SanitizeMaterialNameAsync(string materialName)
	{
		return _dispatcher.InvokeAsync(() => MaterialNameSanitizer.Sanitize(materialName), DispatchSource.Internal);
	}

	public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName)
	{
		return _dispatcher.InvokeAsync(() => 
		{
			document.VerifyAccess();
			var sanitized = MaterialNameSanitizer.Sanitize(materialName);
			// The duplicate count is taken on the name as supplied, not on the sanitized form.
			var duplicateCount = _materialCollector.GetDuplicateMaterialCount(materialName);

			// Any change made by the sanitizer marks the name invalid, and the same name-too-long
			// message is used whatever the sanitizer changed.
			if (sanitized != materialName)
            {
                 return new MaterialNameValidationResult
                 {
                     IsNameValid = false,
                     NumberOfNameDuplicates = duplicateCount,
                     ErrorMessage = MaterialEditor.InvalidName_NameTooLongError_Body
                 };
            }

			return new MaterialNameValidationResult
			{
				IsNameValid = true,
				NumberOfNameDuplicates = duplicateCount
			};
		}, DispatchSource.Internal);
	}
	
	/// <summary>
	/// Each material forms its own group of one, with no lookup in Archicad.
	/// </summary>
	public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material)
	{
		return Task.FromResult(new[] { material });
	}
	
	/// <summary>
	/// Selecting a material does nothing here and returns an already completed task.
	/// </summary>
	public Task SelectMaterialAsync(ICadMaterial material)
	{
		return Task.FromResult(0);
	}

	public async Task RequestOpenMaterialLibraryAsync()
	{
		await OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
	}

	public async Task RequestOpenMaterialEditorAsync()
	{
		await OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs());
	}

}
