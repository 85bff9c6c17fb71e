using System;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Cad.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.FileSystem;

namespace Eltador.Archicad.Plugin.Materials;

/// <summary>
/// This class can be used to update Archicad material appearances. 
/// </summary>
public class ArchicadMaterialWriter
{
	private readonly IHostApi _hostApi;
	private readonly IFileSystemProvider _fileSystemProvider;
	private readonly ILogger _logger;

	/// <summary>
	/// Guards against re-entrant writes on the dispatcher thread; it is not a lock between threads.
	/// </summary>
	private bool _isSaving;

	public ArchicadMaterialWriter(IHostApi hostApi, IFileSystemProvider fileSystemProvider, ILogger logger)
	{
		_hostApi = hostApi;
		_fileSystemProvider = fileSystemProvider;
		_logger = logger;
	}

	/// <summary>
	/// Updates the material by converting the supplied CadMaterial to Archicad material.
	/// This creates new appearance in Archicad project or updates existing apperance if it already exits.
	/// </summary>
	/// <param name="name">Name of the material</param>
	/// <param name="material">Cad material data.</param>
	public WriteMaterialResult WriteMaterial(string name, Material material)
	{
		if (_isSaving)
			throw new InvalidOperationException("Nested save call are not supported.");

		_isSaving = true;

		try
		{
			// A fresh parser is built for every write, so no texture state carries over between
			// materials.
			var parser = new CadMaterialParser(new CadTextureParser(_fileSystemProvider, _logger));
			var archicadMaterialData = parser.DeconstructCadMaterial(material);
			// Override the Archicad material name with the supplied material name.
			archicadMaterialData.Name = name;
			// The name is assigned after deconstruction so the supplied name wins over any name
			// inside the material data.
			return _hostApi.ACWAPI_WriteMaterialData(ref archicadMaterialData);
		}
		catch (Exception exception)
		{
			// All exceptions are turned into a Failed result with index -1, so callers detect
			// failure from Result rather than by catching.
			_logger.LogException(exception);
			var failedIndex = new LibraryMaterialIndex();
			failedIndex.Index = -1;
			return new WriteMaterialResult { Result = Archicad.ArchicadApi.Materials.MaterialImportResult.Failed, Index = failedIndex };
		}
		finally
		{
			// Cleared on every path so that a failed write does not block later saves.
			_isSaving = false;
		}
	}
}
