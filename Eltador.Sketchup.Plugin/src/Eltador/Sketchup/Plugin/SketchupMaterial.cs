/*
 * Wraps a material in a SketchUp model document, caching its display name and preview, and reads
 * or writes its full data on the CAD dispatcher after checking that the document is accessible and
 * the material is not deleted.
 */
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// Represents material instance within SketchUp's model.
	/// </summary>
	public class SketchupMaterial : ICadMaterial
	{
		public IMaterial Material { get; }

		private readonly SketchupDocument _document;
		private readonly ICadDispatcher _cadDispatcher;
		private readonly ISketchupMaterialParser _materialParser;
		private readonly ISketchupMaterialUpdater _materialUpdater;

		internal SketchupMaterial(SketchupDocument document, IMaterial material, ICadDispatcher cadDispatcher, ISketchupMaterialParser materialParser, ISketchupMaterialUpdater materialUpdater)
		{
			_document = document;
			_cadDispatcher = cadDispatcher;
			_materialParser = materialParser;
			_materialUpdater = materialUpdater;

			Material = material;
			// Fills Name and Preview at once so they are set before first use.
			Update();
		}

		public async Task<Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default)
		{
			return await _cadDispatcher.InvokeAsync(() =>
			{
				VerifyAccess();

				// The texture is extracted only here; Update parses without it to build the
				// preview.
				return _materialParser.ParseMaterial(Material, shouldExtractTexture: true);
			});
		}

		public async Task WriteAsync(Material data)
		{
			await _cadDispatcher.InvokeAsync(() =>
			{
				VerifyAccess();

				// The update runs as one named model operation, so it can be undone as a single
				// step.
				_document.Model.RunOperation(SketchUp.MaterialEdit_Title, () =>
				{
					_materialUpdater.UpdateMaterial(Material, data);
				});
			});
		}

		#region Implementation of ICadMaterial

		public ICadDocument Document => _document;

		public string Name { get; private set; }

		public MaterialPreview Preview { get;  private set; }

		#endregion

		/// <summary>
		/// Name and Preview are snapshots; call this again after the material changes to refresh
		/// them.
		/// </summary>
		public void Update()
		{
			Name = Material.GetProperDisplayName();
			var parsedMaterial = _materialParser.ParseMaterial(Material, shouldExtractTexture: false);
			Preview = parsedMaterial.CreatePreview();
		}

		public void VerifyAccess()
		{
			_document.VerifyAccess();

			// A deleted material throws ObjectInvalidException even when the document itself is
			// accessible.
			if (Material.IsDeleted)
			{
				throw new ObjectInvalidException(this);
			}
		}
	}
}
