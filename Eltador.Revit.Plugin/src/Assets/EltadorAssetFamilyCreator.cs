/*
 * Builds, or reuses, a Revit planting family that stands in for an Eltador asset and tags it with
 * the asset's id, source, height and parametric-options parameters. CreateOrGetAssetFamily first
 * looks for a family with the prefixed asset name whose first type carries the same id and source.
 * Failing that, it picks a free name and calls CreateFamily inside one transaction group.
 * CreateFamily chains two family documents made from the planting template: CreateInnerGeometry
 * puts the asset triangles into an inner family through FaceProvider, and an outer family places
 * that inner family, copies its height and adds the parameters before being loaded into the main
 * document. LinkAssetToFamily and EnsureParametricOptionsParameterExists later reopen a loaded
 * family through EditFamily, add missing parameters and load it back with overwrite options.
 */
using System;
using System.Linq;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Eltador.Cad.Assets;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.UnitConversion;
using Family = Autodesk.Revit.DB.Family;

using GlmSharp;

namespace Eltador.Revit.Plugin.Assets
{
    /// <summary>
    /// Dynamically creates a FamilySymbol for linking Eltador assets/trees behind the scenes.
    /// Consider this an implementation detail, as it is rarely necessary for any code to work directly with these FamilySymbols.
    /// </summary>
    public class EltadorAssetFamilyCreator : IEltadorAssetFamilyCreator
    {
        /// <summary>
        /// Minimal height of a family intended to link the asset.
        /// </summary>
        private const double MinHeightValue = 0.001;

        /// <summary>
        /// Collaborators set once by the constructor: DocumentHelper creates family documents from
        /// the template, FaceProvider adds the triangle geometry, the logger records geometry
        /// failures and the file system provider deletes the temporary family files.
        /// </summary>
        private readonly DocumentHelper _documentHelper;
        private readonly FaceProvider _faceProvider;
        private readonly ILogger _logger;
        private readonly IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// Both the inner and the outer family are created from this template, and both read or
        /// write its height through BuiltInParameter.CASEWORK_HEIGHT.
        /// </summary>
        private const string TemplateName = "Metric Planting";
        /// <summary>
        /// These names match the constants of EltadorAssetManager, which reads them back from
        /// loaded family symbols; CreateFamily and TryGetExistingFamily spell the same names as
        /// literals.
        /// </summary>
        private const string AssetIdParameter = "EltadorAssetId";
        private const string AssetSourceParameter = "EltadorAssetSource";
        private const string NativeAssetHeightParameter = "EltadorNativeAssetHeight";
        private const string ParametricOptionsParameter = "EltadorParametricOptions";

        /// <summary>
        /// Every asset definition family name starts with this text, and
        /// EltadorAssetManager.IsLinkedAsset rejects symbols whose family name starts with it.
        /// </summary>
        public string AssetDefinitionPrefix => "Eltador AssetDefinition";

        /// <summary>
        /// The type parameter holding the height of an asset family's symbol (the height parameter of the planting template).
        /// </summary>
        public const string HeightParameterName = "Height";

        /// <inheritdoc cref="EltadorAssetFamilyCreator"/>
        public EltadorAssetFamilyCreator(DocumentHelper documentHelper, FaceProvider faceProvider, ILogger logger, IFileSystemProvider fileSystemProvider)
        {
            _documentHelper = documentHelper;
            _faceProvider = faceProvider;
            _logger = logger;
            _fileSystemProvider = fileSystemProvider;
        }

        /// <inheritdoc cref="IEltadorAssetFamilyCreator.CreateOrGetAssetFamily"/>
        public FamilySymbol CreateOrGetAssetFamily(Document document, PlaceableAsset definition)
        {
            // A family is reused only when it has the exact unsuffixed name and its first type
            // carries the same asset id and source.
            if (TryGetExistingFamily(document, definition, out Family family))
            {
                // Returns the first type of the matched family, the same type whose parameters
                // were checked.
                return document.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
            }

            string familyName = GetFamilyNameFromDefinition(definition);

            // Name clashes are checked against family symbol names, not family names. A taken name
            // that did not match in TryGetExistingFamily, for example because the asset id
            // differs, gets the first free numeric suffix: if 'Eltador AssetDefinition Oak' and
            // 'Eltador AssetDefinition Oak 1' exist, the new family becomes 'Eltador
            // AssetDefinition Oak 2'.
            var existingFamilies = new FilteredElementCollector(document)
                .OfClass(typeof(FamilySymbol));
            if (existingFamilies.Any(f => f.Name == familyName))
            {
                int familyNameSuffix = 1;
                while (existingFamilies.Any(f => f.Name == $"{familyName} {familyNameSuffix}"))
                {
                    familyNameSuffix++;
                }
                familyName = $"{familyName} {familyNameSuffix}";
            }

            // Assimilate merges the transactions committed in the main document during
            // CreateFamily into a single undo entry named after the asset.
            using (var group = new TransactionGroup(document))
            {
                group.Start(string.Format(Eltador.Localization.Revit.AssetLink_Import_Name, RevitUtils.SanitizeElementName(definition.Name)));

                family = CreateFamily(document, definition, familyName);
                // The first type id is taken from the family that CreateFamily has just loaded.
                var id = family.GetFamilySymbolIds().First();
                var familySymbol = (FamilySymbol)document.GetElement(id);

                group.Assimilate();

                return familySymbol;
            }
        }

        /// <summary>
        /// The family of an asset is named after the asset, behind the prefix that keeps asset families out of the
        /// families offered for linking.
        /// </summary>
        private string GetFamilyNameFromDefinition(PlaceableAsset definition)
        {
            // Sanitizing the asset name here keeps the name used at creation and the name searched
            // in TryGetExistingFamily identical for the same asset.
            return $"{AssetDefinitionPrefix} {RevitUtils.SanitizeElementName(definition.Name)}";
        }

        /// <summary>
        /// Looks for an existing family that was created for the given asset definition and outputs the <see cref="Family"/>.
        /// </summary>
        private bool TryGetExistingFamily(Document document, PlaceableAsset definition, out Family family)
        {
            // Several families may share the name; each one is checked by its first type only, and
            // the first family that passes wins.
            string familyName = GetFamilyNameFromDefinition(definition);

            var families = new FilteredElementCollector(document)
                .OfClass(typeof(Family))
                .Where(f => f.Name == familyName)
                .ToList();

            if (families.Any())
            {
                foreach (Family foundFamily in families)
                {
                    var id = foundFamily.GetFamilySymbolIds().First();
                    var element = (FamilySymbol)document.GetElement(id);
                    if (IsMatchingFamilySymbol(element) &&
                        IsMatchingAssetSourceType(element))
                    {
                        family = foundFamily;
                        return true;
                    }
                }
            }

            family = null;
            return false;

            // local implementations
            bool IsMatchingFamilySymbol(FamilySymbol element)
            {
                // Matches only when the id parameter exists, has a value, parses as a Guid and
                // equals the definition id; an unparsable value counts as no match.
                return element.TryGetParameterValue("EltadorAssetId", out string id) &&
                       Guid.TryParse(id, out Guid result) &&
                       result == definition.Id;
            }
            bool IsMatchingAssetSourceType(FamilySymbol candidateSymbol)
            {
                // A family without the source parameter is treated as Unspecified, so it matches
                // only definitions whose source is Unspecified; a present but unparsable value
                // never matches.
                if (candidateSymbol.TryGetParameterValue(AssetSourceParameter, out string source))
                {
                    return AssetSourceTypeSerializer.TryParse(source, out AssetSourceType type) && definition.AssetSource == type;
                }
                else
                {
                    return definition.AssetSource == AssetSourceType.Unspecified;
                }
            }
        }

        /// <inheritdoc cref="IEltadorAssetFamilyCreator.LinkAssetToFamily"/>
        public void LinkAssetToFamily(Document document, PlaceableAsset asset, string parametricOptionsData, ElementId targetFamilySymbolId)
        {
            // First throws InvalidOperationException if no symbol in the document has the target
            // id.
            var familySymbols = new FilteredElementCollector(document)
                .OfClass(typeof(FamilySymbol));

            FamilySymbol familySymbol = familySymbols.Cast<FamilySymbol>()
                                                     .First(fs => fs.Id == targetFamilySymbolId);

            var family = familySymbol.Family;
            // EditFamily opens a separate family document, which is closed without saving at the
            // end; the changes reach the project only through LoadFamily.
            var familyDocument = document.EditFamily(family);

            using (var transaction = new SafeTransaction(familyDocument, Eltador.Localization.Revit.AssetLink_AddParams_Name))
            {
                var familyManager = familyDocument.FamilyManager;

                var types = familyManager.Types.Cast<FamilyType>().ToList();
                // Single throws when no type, or more than one type, carries the symbol's name.
                if (types.Count > 1)
                {
                    // Multiple types are unexpected here but may happen when previous verisons of this familly failed
                    // to decommit existing paremeter values (due to missing CurrentType specification).
                    // To make sure the common type is active, we explicitly set it as the current one
                    var commonType = types.Single(ft => ft.Name == familySymbol.Name);
                    familyManager.CurrentType = commonType;
                }

                // Each parameter is added only when it is missing, so calling this again on an
                // already linked family just updates the values.
                if (!familyManager.TryGetParameter(AssetIdParameter, out FamilyParameter assetIdParameter))
                {
                    assetIdParameter = RevitMultiVersion.AddParameter(familyManager, AssetIdParameter, ParameterSpecification.Text, false);
                }
                if (!familyManager.TryGetParameter(AssetSourceParameter, out FamilyParameter assetSourceParameter))
                {
                    assetSourceParameter = RevitMultiVersion.AddParameter(familyManager, AssetSourceParameter, ParameterSpecification.Text, false);
                }
                if (!familyManager.TryGetParameter(NativeAssetHeightParameter, out FamilyParameter nativeAssetHeightParameter))
                {
                    nativeAssetHeightParameter = RevitMultiVersion.AddParameter(familyManager, NativeAssetHeightParameter, ParameterSpecification.Length, false);
                }
                if (!familyManager.TryGetParameter(EltadorAssetManager.AssetHeightParameter, out FamilyParameter assetHeightParameter))
                {
                    assetHeightParameter = RevitMultiVersion.AddParameter(familyManager, EltadorAssetManager.AssetHeightParameter, ParameterSpecification.Length, true);
                }
                if (!familyManager.TryGetParameter(ParametricOptionsParameter, out FamilyParameter parametricOptionsParameter))
                {
                    parametricOptionsParameter = RevitMultiVersion.AddParameter(familyManager, ParametricOptionsParameter, ParameterSpecification.Text, true);
                }
                // These Set calls write to familyManager.CurrentType, which is why the current
                // type is fixed above when several types exist.
                familyManager.Set(assetIdParameter, asset.Id.ToString());
                familyManager.Set(assetSourceParameter, AssetSourceTypeSerializer.Format(asset.AssetSource));

                // Both height parameters get the outline height. EltadorAssetManager.ExtractScale
                // divides EltadorHeight by EltadorNativeAssetHeight, so right after linking the
                // scale is 1, for example 2.5 / 2.5.
                var data = new AssetOutlineData(asset);
                familyManager.Set(nativeAssetHeightParameter, data.Height);
                familyManager.Set(assetHeightParameter, data.Height);
                // A null options string is stored as an empty string.
                familyManager.Set(parametricOptionsParameter, parametricOptionsData ?? string.Empty);

                transaction.Commit();
            }

            // The family is loaded back only after the transaction has been committed in the
            // family document, so the project receives the added parameters and their values.
            familyDocument.LoadFamily(document, new OverwriteLoadOptions());

            familyDocument.Close(saveModified: false);
        }

        public void EnsureParametricOptionsParameterExists(FamilySymbol familySymbol)
        {
            var family = familySymbol.Family;
            var familyDocument = familySymbol.Document.EditFamily(family);

            // When the parameter already exists, the family document is closed without reloading,
            // which leaves the project family untouched.
            if (familyDocument.FamilyManager.TryGetParameter(ParametricOptionsParameter, out FamilyParameter parametricOptionsParameter))
            {
                familyDocument.Close(saveModified: false);
                return;
            }

            using (var transaction = new SafeTransaction(familyDocument, Eltador.Localization.Revit.AssetLink_AddParams_Name))
            {
                var familyManager = familyDocument.FamilyManager;

                // Only the options parameter is added here, and no value is set, unlike in
                // LinkAssetToFamily.
                RevitMultiVersion.AddParameter(familyManager, ParametricOptionsParameter, ParameterSpecification.Text, true);

                transaction.Commit();
            }

            familyDocument.LoadFamily(familySymbol.Document, new OverwriteLoadOptions());
            familyDocument.Close(saveModified: false);
        }

        /// <summary>
        /// Creates the outer family document from the planting template and loads the inner geometry family into it.
        /// Places an instance of the inner geometry, takes over its height and adds the asset parameters.
        /// Both documents are saved to temporary files, which are deleted after loading.
        /// Loads the created family into the provided main document.
        /// </summary>
        /// <returns>Family loaded to main doc.</returns>
        private Family CreateFamily(Document mainDocument, PlaceableAsset definition, string familyName)
        {
            var application = mainDocument.Application;
            // The UTC tick count makes the inner family name differ between calls, even when the
            // outer family name is the same.
            var innerFamilyName = $"{familyName}_{DateTime.UtcNow.Ticks}";
            var innerGeometry = CreateInnerGeometry(application, definition, innerFamilyName);

            var newDocument = _documentHelper.CreateNewFromFamilyTemplate(application, TemplateName, familyName);
            // The inner family must be loaded into the outer document before the inner document is
            // closed. Its path is read before Close because the document object cannot be used
            // afterwards, and the temporary file is then deleted.
            var innerFamily = innerGeometry.LoadFamily(newDocument);
            var innerGeometryFileName = innerGeometry.PathName;
            innerGeometry.Close(saveModified: false);
            _fileSystemProvider.Delete(innerGeometryFileName);

            var id = innerFamily.GetFamilySymbolIds().First();
            using (var transaction = new SafeTransaction(newDocument, Eltador.Localization.Revit.AssetLink_OuterPlanting_Name))
            {
                var innerGeometrySymbol = (FamilySymbol)newDocument.GetElement(id);
                // A symbol must be active before NewFamilyInstance can place it.
                innerGeometrySymbol.Activate();
                // The inner geometry is placed once, at the origin of the outer family.
                newDocument.FamilyCreate.NewFamilyInstance(XYZ.Zero, innerGeometrySymbol, StructuralType.NonStructural);
                // The inner type's height was set from the outline in CreateInnerGeometry. Copying
                // it gives the outer family the same height, which is also stored as the native
                // height below.
                var height = innerGeometrySymbol.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT).AsDouble();

                var heightParameter = newDocument.FamilyManager.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
                newDocument.FamilyManager.Set(heightParameter, height);

                var idParam = RevitMultiVersion.AddParameter(newDocument.FamilyManager, "EltadorAssetId", ParameterSpecification.Text, false);
                newDocument.FamilyManager.Set(idParam, definition.Id.ToString());

                var sourceParam = RevitMultiVersion.AddParameter(newDocument.FamilyManager, "EltadorAssetSource", ParameterSpecification.Text, false);
                newDocument.FamilyManager.Set(sourceParam, AssetSourceTypeSerializer.Format(definition.AssetSource));

                var nativeHeightParam = RevitMultiVersion.AddParameter(newDocument.FamilyManager, "EltadorNativeAssetHeight", ParameterSpecification.Length, false);
                newDocument.FamilyManager.Set(nativeHeightParam, height);

                // The options parameter is created without a value; LinkAssetToFamily fills it
                // later.
                RevitMultiVersion.AddParameter(newDocument.FamilyManager, "EltadorParametricOptions", ParameterSpecification.Text, true);

                transaction.Commit();
            }

            // The outer family is loaded into the main document inside the caller's transaction
            // group, and its temporary file is removed after closing.
            var family = newDocument.LoadFamily(mainDocument, new OverwriteLoadOptions());
            var familyFilename = newDocument.PathName;
            newDocument.Close(saveModified: false);
            _fileSystemProvider.Delete(familyFilename);

            return family;
        }

        /// <summary>
        /// Creates a family document from the planting template.
        /// Adds the asset outline as a direct shape built from its triangles
        /// and sets the family height to the outline height.
        /// </summary>
        /// <returns>Family document with geometry defined by outline.</returns>
        private Document CreateInnerGeometry(Application application, PlaceableAsset definition, string innerFamilyName)
        {
            var innerDocument = _documentHelper.CreateNewFromFamilyTemplate(application, TemplateName, innerFamilyName);
            var data = new AssetOutlineData(definition);

            using (var transaction = new SafeTransaction(innerDocument, Eltador.Localization.Revit.AssetLink_InnerGeometry_Name))
            {
                // A geometry failure is logged as critical with the asset id and name and then
                // rethrown. The transaction is therefore disposed without Commit, and CreateFamily
                // stops before any outer family is created.
                try
                {
                    _faceProvider.AddFaces(innerDocument, data.Vertices, data.Indices, string.Format(Eltador.Localization.Revit.AssetLink_FacesLabel_Name, RevitUtils.SanitizeElementName(definition.Name)));
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, $"Error adding geometry for asset {definition.Id} ({definition.Name})", LogLevel.Critical);
                    throw;
                }

                // This height is the value that CreateFamily later reads back from the inner
                // symbol.
                var heightParameter = innerDocument.FamilyManager.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
                innerDocument.FamilyManager.Set(heightParameter, data.Height);
                transaction.Commit();
            }

            return innerDocument;
        }

        /// <summary>
        /// Converts the asset mesh into Revit coordinates once, and the result serves for both the
        /// geometry and the height.
        /// </summary>
        private class AssetOutlineData
        {
            public XYZ[] Vertices { get; }

            public int[] Indices { get; }

            public double Height { get; }

            public AssetOutlineData(PlaceableAsset asset)
            {
                // Each point (x, y, z) becomes (x, -z, y) and is then divided by
                // RevitConstants.FeetToMeter; for example, (1, 2, 3) becomes (1, -3, 2) before the
                // division.
                Vertices = asset.Points.Select(p => new XYZ(p.x, -p.z, p.y) / RevitConstants.FeetToMeter).ToArray();
                Indices = asset.TriangleIndices;
                // Min and Max throw InvalidOperationException for an asset without points.
                Height = DetermineHeight(Vertices.Min(v => v.Z), Vertices.Max(v => v.Z));
            }

            /// <summary>
            /// Returns the top of the mesh when it lies above MinHeightValue, otherwise the depth
            /// below zero, otherwise MinHeightValue itself. For example, Z from -0.5 to 0.0005
            /// gives 0.5, and a flat mesh at Z 0 gives 0.001.
            /// </summary>
            private double DetermineHeight(double min, double max)
            {
                if (max > MinHeightValue)
                {
                    return max;
                }

                if (min < -MinHeightValue)
                {
                    return -min;
                }

                return MinHeightValue;
            }
        }
    }
}
