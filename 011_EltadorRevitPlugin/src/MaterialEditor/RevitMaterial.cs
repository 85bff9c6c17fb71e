/*
 * Wraps one Revit material element so an editor can show its name and preview, read it as editor
 * material data and write changes back. ReadAsync and WriteAsync run their work through the Revit
 * API dispatcher marked as external. Each checks access first, then either asks the source
 * selector for editor data or calls Write. Write changes the element through the updater and saves
 * the data to material storage inside one transaction, with a precedence flag that is set when the
 * updater reported the material as non-writable.
 */
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;

using Eltador.Localization;

using Eltador.Materials;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;

using System;
using System.Threading.Tasks;

using Material = Autodesk.Revit.DB.Material;


namespace Eltador.Revit.Plugin.MaterialEditor
{
	public class RevitMaterial : ICadMaterial
	{
		private readonly IRevitApiDispatcher _apiDispatcher;

		private readonly IMaterialStorage _materialStorage;
		private readonly IMaterialSourceSelector _materialSourceSelector;
		private readonly IMaterialUpdater _materialUpdater;
		private readonly ILogger _logger;

		public RevitMaterial(
			Material material,
			ICadDocument document,
			IRevitApiDispatcher apiDispatcher,
			IMaterialSourceSelector materialSourceSelector,
			IMaterialStorage materialStorage,
			IMaterialUpdater materialUpdater,
			ILogger logger
		)
		{
			_apiDispatcher = apiDispatcher;
			_materialStorage = materialStorage;
			_materialUpdater = materialUpdater;
			_materialSourceSelector = materialSourceSelector;
			_logger = logger;

			Document = document;
			Material = material;
			ElementId = material.Id;

			// Name and Preview are filled only here and in later UpdateProperties calls, so they
			// go stale after edits until that method is called again.
			UpdateProperties();
		}

		public Material Material { get; }
		public ElementId ElementId { get; }
		public ICadDocument Document { get; }
		public string Name { get; private set; }
		public MaterialPreview Preview { get; private set; }

		public Task<Eltador.Cad.Materials.Material> ReadAsync()
		{
			return _apiDispatcher.InvokeAsync(
				() =>
				{
					VerifyAccess();
					return _materialSourceSelector.GetMaterialForEditor(Material);
				},
				DispatchSource.External);
		}

		public Task WriteAsync(Eltador.Cad.Materials.Material data)
		{
			return _apiDispatcher.InvokeAsync(
				() =>
				{
					VerifyAccess();
					Write(data);
				},
				DispatchSource.External);
		}

		public void VerifyAccess()
		{
			((RevitDocument)Document).VerifyAccess();
			// A deleted or otherwise invalid element stops the call with ObjectInvalidException
			// before any material data is touched.
			if (!Material.IsValidObject)
			{
				throw new ObjectInvalidException(this);
			}
		}

		public void Write(Eltador.Cad.Materials.Material data)
		{
			using (var transaction = new SafeTransaction(Material.Document, Eltador.Localization.Revit.MaterialEdit_Title))
			{
				var existingMaterial = _materialStorage.Read(Material);

				// When the updater throws NonWritableMaterialException, the element keeps its old
				// data, but the new data is still stored with precedence and the transaction
				// commits.
				bool createdBackup = false;
				bool updateSucceeded = true;

				try
				{
					updateSucceeded = _materialUpdater.Update(Material, data, existingMaterial.Material);
				}
				catch (NonWritableMaterialException exception)
				{
					_logger.LogException(exception, "Failed to write Material " + Material.Name);
					createdBackup = true;
				}

				// Only a false result from the updater rolls back; other exceptions from the
				// updater pass on out of this method.
				if (!updateSucceeded)
				{
					transaction.RollBack();
					throw new Exception("An error occurred updating Eltador Material " + Material.Name);
				}

				// The storage write comes before Commit so that it is part of the same transaction
				// as the element update.
				_materialStorage.Write(Material, new MaterialWithPrecedence(data, createdBackup));
				transaction.Commit();
			}
		}

		public void UpdateProperties()
		{
			Name = Material.Name;
			var matForEditor = _materialSourceSelector.GetMaterialForEditor(Material);
			// The preview is built from whichever material the source selector returns, which is
			// the same data ReadAsync hands to the editor.
			Preview = matForEditor.CreatePreview();
		}
	}
}
