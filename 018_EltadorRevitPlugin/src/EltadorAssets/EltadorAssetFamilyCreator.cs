/*
 * Builds Revit planting families from a placeable asset's triangle mesh and stores the asset's
 * identity on them. CreateOrGetAssetFamily first reuses a family whose name, stored asset id and
 * stored source all match. Otherwise it picks a free name and, inside one transaction group,
 * CreateFamily builds an inner family holding the mesh faces. It nests one instance of that inner
 * family in an outer family carrying the Eltador parameters, then loads the outer family into the
 * project. LinkAssetToFamily and EnsureParametricOptionsParameterExists instead open an existing
 * family for editing, add or set the same parameters, load it back with overwrite and close it
 * unsaved.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.Revit.Plugin.Revit;
using Eltador.Localization;
using Eltador.ReferenceProvider;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Revit.Plugin.EltadorAssets
{
	public partial class EltadorAssetFamilyCreator : IEltadorAssetFamilyCreator
	{
		/// <summary>
		/// Converts an asset's points to Revit feet with Z up and derives a positive height from
		/// their vertical extent.
		/// </summary>
		private class AssetOutlineData
		{
			private const double MinHeightValue = 0.001;

			public XYZ[] Vertices { get; }

			public int[] Indices { get; }

			public double Height { get; }

			public AssetOutlineData(PlaceableAsset asset)
			{
				// Each point (x, y, z) in metres becomes (x, -z, y) divided by 0.3048, so the
				// asset's y becomes Revit Z; for example (0.3048, 0.6096, 0) becomes (1, 0, 2) ft.
				// An asset with no points makes the Min call below throw
				// InvalidOperationException.
				Vertices = asset.Points.Select((vec3 p) => new XYZ(p.x, 0f - p.z, p.y) / 0.3048).ToArray();
				Indices = asset.TriangleIndices;
				Height = DetermineHeight(Vertices.Min((XYZ v) => v.Z), Vertices.Max((XYZ v) => v.Z));
			}

			/// <summary>
			/// Uses the top of the mesh if it rises above 0.001 ft, else the depth below zero if it
			/// sinks below -0.001 ft, else 0.001. For example min -0.5 and max 2 gives 2, min -3
			/// and max 0 gives 3, and a flat mesh gives 0.001, so the height is never zero.
			/// </summary>
			private double DetermineHeight(double min, double max)
			{
				if (max > 0.001)
				{
					return max;
				}
				if (min < -0.001)
				{
					return 0.0 - min;
				}
				return 0.001;
			}
		}

		private readonly DocumentHelper _documentHelper;

		private readonly FaceProvider _faceProvider;

		private readonly ILogger _logger;

		private const string TemplateName = "Metric Planting";

		/// <summary>
		/// EltadorAssetManager.IsLinkedAsset treats families whose name starts with this prefix as
		/// not linked.
		/// </summary>
		public string AssetDefinitionPrefix => "Eltador AssetDefinition";

		public EltadorAssetFamilyCreator(DocumentHelper documentHelper, FaceProvider faceProvider, ILogger logger)
		{
			_documentHelper = documentHelper;
			_faceProvider = faceProvider;
			_logger = logger;
		}

		public FamilySymbol CreateOrGetAssetFamily(Document document, PlaceableAsset definition)
		{
			// A reused family yields its first symbol, and no transaction is opened.
			if (TryGetExistingFamily(document, definition, out Family family))
			{
				return document.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
			}
			string familyNameFromDefinition = GetFamilyNameFromDefinition(definition);
			// The clash check below is against symbol names, not family names. A same-named family
			// rejected above because its id or source differ forces a suffix. For example, if
			// "Oak" and "Oak 1" exist, the new name is "Oak 2".
			IEnumerable<Element> source = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol));
			if (source.Any((Element f) => f.Name == familyNameFromDefinition))
			{
				int familyNameSuffix = 1;
				while (source.Any((Element f) => f.Name == $"{familyNameFromDefinition} {familyNameSuffix}"))
				{
					familyNameSuffix++;
				}
				familyNameFromDefinition = $"{familyNameFromDefinition} {familyNameSuffix}";
			}
			FamilySymbol result;
			// The group gathers the transactions run by CreateFamily, and Assimilate merges them
			// into one undo step. If CreateFamily throws, the group is disposed without being
			// assimilated.
			using (TransactionGroup transactionGroup = new TransactionGroup(document))
			{
				transactionGroup.Start(string.Format(Localization.Revit.AssetLink_Import_Name, RevitUtils.SanitizeElementName(definition.Name)));
				family = CreateFamily(document, definition, familyNameFromDefinition);
				ElementId id = family.GetFamilySymbolIds().First();
				result = (FamilySymbol)document.GetElement(id);
				transactionGroup.Assimilate();
			}
			return result;
		}

		/// <summary>
		/// Only families with exactly the derived name are checked. The first one whose first
		/// symbol carries both the same asset id and the same source is returned.
		/// </summary>
		private bool TryGetExistingFamily(Document document, PlaceableAsset definition, out Family family)
		{
			string name = GetFamilyNameFromDefinition(definition);
			List<Element> list = new FilteredElementCollector(document).OfClass(typeof(Family)).Where((Element f) => f.Name == name).ToList();
			if (list.Any())
			{
				foreach (Family item in list)
				{
					ElementId id = item.GetFamilySymbolIds().First();
					FamilySymbol familySymbol = (FamilySymbol)document.GetElement(id);
					if (IsSameAssetVersion(familySymbol) && HasSameAssetSource(familySymbol))
					{
						family = item;
						return true;
					}
				}
			}
			family = null;
			return false;
			// A missing or unparseable id parameter never matches.
			bool IsSameAssetVersion(FamilySymbol element)
			{
				if (!element.TryGetParameterValue("EltadorAssetId", out string value))
				{
					return false;
				}
				if (!Guid.TryParse(value, out var result))
				{
					return false;
				}
				return result == definition.Id;
			}
			// A symbol without a source parameter matches only a Native definition. A source value
			// that cannot be parsed never matches.
			bool HasSameAssetSource(FamilySymbol element)
			{
				AssetSourceType value2 = default(AssetSourceType);
				if (!element.TryGetParameterValue("EltadorAssetSource", out string value))
				{
					return definition.AssetSource == AssetSourceType.Native;
				}
				if (!AssetSourceTypeSerializer.TryParse(value, ref value2))
				{
					return false;
				}
				return definition.AssetSource == value2;
			}
		}

		public void LinkAssetToFamily(Document document, PlaceableAsset asset, string parametricOptionsData, ElementId targetFamilySymbolId)
		{
			IEnumerable<Element> source = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol));
			// First throws if no family symbol in the document has this id.
			FamilySymbol familySymbol = (FamilySymbol)source.First((Element fs) => fs.Id == targetFamilySymbolId);
			Document document2 = document.EditFamily(familySymbol.Family);
			using (SafeTransaction safeTransaction = new SafeTransaction(document2, Localization.Revit.AssetLink_AddParams_Name))
			{
				FamilyManager familyManager = document2.FamilyManager;
				List<FamilyType> list = familyManager.Types.Cast<FamilyType>().ToList();
				// With several types, the target symbol's type is made current so the type
				// parameters below are written to it. Single throws if no type, or more than one,
				// has that name.
				if (list.Count > 1)
				{
					FamilyType currentType = list.Single((FamilyType ft) => ft.Name == familySymbol.Name);
					familyManager.CurrentType = currentType;
				}
				// Each parameter is added only when absent, so repeated linking reuses the
				// existing ones. Id, source and native height are type parameters, while height
				// and options are instance parameters.
				if (!familyManager.TryGetParameter("EltadorAssetId", out var parameter))
				{
					parameter = RevitMultiVersion.AddParameter(familyManager, "EltadorAssetId", ParameterSpecification.Text, isInstance: false);
				}
				if (!familyManager.TryGetParameter("EltadorAssetSource", out var parameter2))
				{
					parameter2 = RevitMultiVersion.AddParameter(familyManager, "EltadorAssetSource", ParameterSpecification.Text, isInstance: false);
				}
				if (!familyManager.TryGetParameter("EltadorNativeAssetHeight", out var parameter3))
				{
					parameter3 = RevitMultiVersion.AddParameter(familyManager, "EltadorNativeAssetHeight", ParameterSpecification.Length, isInstance: false);
				}
				if (!familyManager.TryGetParameter("EltadorHeight", out var parameter4))
				{
					parameter4 = RevitMultiVersion.AddParameter(familyManager, "EltadorHeight", ParameterSpecification.Length, isInstance: true);
				}
				if (!familyManager.TryGetParameter("EltadorParametricOptions", out var parameter5))
				{
					parameter5 = RevitMultiVersion.AddParameter(familyManager, "EltadorParametricOptions", ParameterSpecification.Text, isInstance: true);
				}
				familyManager.Set(parameter, asset.Id.ToString());
				familyManager.Set(parameter2, AssetSourceTypeSerializer.Format(asset.AssetSource));
				AssetOutlineData assetOutlineData = new AssetOutlineData(asset);
				// Native and instance height get the same outline height, so ExtractScale's ratio
				// is 1 for an instance that keeps this value.
				familyManager.Set(parameter3, assetOutlineData.Height);
				familyManager.Set(parameter4, assetOutlineData.Height);
				familyManager.Set(parameter5, parametricOptionsData ?? string.Empty);
				safeTransaction.Commit();
			}
			// The edited family is loaded into the project, overwriting the old definition, before
			// its document is closed unsaved.
			document2.LoadFamily(document, new OverwriteLoadOptions());
			document2.Close(saveModified: false);
		}

		public void EnsureParametricOptionsParameterExists(FamilySymbol familySymbol)
		{
			Document document = familySymbol.Document.EditFamily(familySymbol.Family);
			// If the parameter already exists, the family document is closed without reloading
			// anything.
			if (document.FamilyManager.TryGetParameter("EltadorParametricOptions", out _))
			{
				document.Close(saveModified: false);
				return;
			}
			using (SafeTransaction safeTransaction = new SafeTransaction(document, Localization.Revit.AssetLink_AddParams_Name))
			{
				RevitMultiVersion.AddParameter(document.FamilyManager, "EltadorParametricOptions", ParameterSpecification.Text, isInstance: true);
				safeTransaction.Commit();
			}
			document.LoadFamily(familySymbol.Document, new OverwriteLoadOptions());
			document.Close(saveModified: false);
		}

		/// <summary>
		/// The inner family is built and loaded into a fresh outer family, and that document is
		/// closed. The outer family then gets one instance of it at the origin plus the Eltador
		/// parameters, and is loaded into the main document.
		/// </summary>
		private Family CreateFamily(Document mainDocument, PlaceableAsset definition, string familyName)
		{
			Autodesk.Revit.ApplicationServices.Application application = mainDocument.Application;
			// The UTC tick suffix gives the inner family a name that differs from the outer
			// family's name.
			string innerFamilyName = $"{familyName}_{DateTime.UtcNow.Ticks}";
			Document document = CreateInnerGeometry(application, definition, innerFamilyName);
			Document document2 = _documentHelper.CreateNewFromFamilyTemplate(application, "Metric Planting", familyName);
			Family family = document.LoadFamily(document2);
			document.Close(saveModified: false);
			using (SafeTransaction safeTransaction = new SafeTransaction(document2, Localization.Revit.AssetLink_OuterPlanting_Name))
			{
				ElementId id = family.GetFamilySymbolIds().First();
				FamilySymbol familySymbol = (FamilySymbol)document2.GetElement(id);
				// A symbol must be activated before an instance of it can be placed.
				familySymbol.Activate();
				document2.FamilyCreate.NewFamilyInstance(new XYZ(), familySymbol, StructuralType.NonStructural);
				// The inner symbol's height was set to the outline height in CreateInnerGeometry.
				// It is copied to the outer family's height and native height, which ExtractScale
				// later divides by.
				double num = familySymbol.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT).AsDouble();
				FamilyParameter parameter = document2.FamilyManager.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
				document2.FamilyManager.Set(parameter, num);
				FamilyParameter parameter2 = RevitMultiVersion.AddParameter(document2.FamilyManager, "EltadorAssetId", ParameterSpecification.Text, isInstance: false);
				document2.FamilyManager.Set(parameter2, definition.Id.ToString());
				FamilyParameter parameter3 = RevitMultiVersion.AddParameter(document2.FamilyManager, "EltadorAssetSource", ParameterSpecification.Text, isInstance: false);
				document2.FamilyManager.Set(parameter3, AssetSourceTypeSerializer.Format(definition.AssetSource));
				FamilyParameter parameter4 = RevitMultiVersion.AddParameter(document2.FamilyManager, "EltadorNativeAssetHeight", ParameterSpecification.Length, isInstance: false);
				document2.FamilyManager.Set(parameter4, num);
				// The options parameter is created empty. LinkAssetToFamily or
				// WriteParametricOptions fill it later.
				RevitMultiVersion.AddParameter(document2.FamilyManager, "EltadorParametricOptions", ParameterSpecification.Text, isInstance: true);
				safeTransaction.Commit();
			}
			// Returns the family as loaded into the main document, not the one held by the outer
			// family document.
			Family result = document2.LoadFamily(mainDocument, new OverwriteLoadOptions());
			document2.Close(saveModified: false);
			return result;
		}

		/// <summary>
		/// Returns the new inner family document still open. CreateFamily loads it into the outer
		/// family and closes it.
		/// </summary>
		private Document CreateInnerGeometry(Autodesk.Revit.ApplicationServices.Application application, PlaceableAsset definition, string innerFamilyName)
		{
			Document document = _documentHelper.CreateNewFromFamilyTemplate(application, "Metric Planting", innerFamilyName);
			AssetOutlineData assetOutlineData = new AssetOutlineData(definition);
			using (SafeTransaction safeTransaction = new SafeTransaction(document, Localization.Revit.AssetLink_InnerGeometry_Name))
			{
				try
				{
					_faceProvider.AddFaces(document, assetOutlineData.Vertices, assetOutlineData.Indices, string.Format(Localization.Revit.AssetLink_FacesLabel_Name, RevitUtils.SanitizeElementName(definition.Name)));
				}
				catch (Exception exception)
				{
					// The failure is logged with the asset's id and name, then rethrown, so the
					// transaction is never committed.
					_logger.LogException(exception, $"Error adding geometry for asset {definition.Id} ({definition.Name})", LogLevel.Error);
					throw;
				}
				FamilyParameter parameter = document.FamilyManager.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
				document.FamilyManager.Set(parameter, assetOutlineData.Height);
				safeTransaction.Commit();
			}
			return document;
		}
	}
}
