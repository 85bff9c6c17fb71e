/*
 * Finds or builds the Revit family that represents an asset definition. GetOrCreateFamilySymbol
 * first looks for a family whose name equals the sanitized definition name and whose first symbol
 * carries the definition's id. If none matches, it builds one inside a transaction group.
 * CreateBaseFamilyDocument writes the outline mesh into a new family document, and CreateFamily
 * loads that document into a second family document, places an instance, adds the id and
 * native-height parameters and loads the result into the project. A final transaction renames the
 * family and its symbol. Both family documents come from FamilyDocumentFactory and are closed
 * without saving.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Eltador.Assets;

namespace App
{
    public class FamilySymbolProvider
    {
        #region Custom Types, Enums & Constants
        /// <summary>
        /// Template name handed to the factory for both the base document and the outer family
        /// document.
        /// </summary>
        private const string PlantingTemplateName = "Metric Planting";

        private readonly FamilyDocumentFactory m_FamilyDocumentFactory;
        #endregion

        #region Construction & Destruction

        public FamilySymbolProvider(FamilyDocumentFactory FamilyDocumentFactory)
        {
            m_FamilyDocumentFactory = FamilyDocumentFactory;
        }

        #endregion
        #region Public Properties

        public FamilySymbol GetOrCreateFamilySymbol(Document Document, AssetDefinition Definition)
        {
            Family Family;

            // A matching family is reused, so the same definition placed twice yields one family.
            if (CheckOrNewFamily (Document, Definition, out Family) == false)
            {
                FamilySymbol FamilySymbol;
                // The group spans the load done in CreateFamily and the rename; Assimilate merges
                // them into a single undo entry.
                using (TransactionGroup TransactionGroup = new TransactionGroup(Document))
                {
                    TransactionGroup.Start(String.Format("Create Family {0}", Definition.Name));

                    Family = CreateFamily (Document, Definition);

                    using (RevitTransaction Transaction = new RevitTransaction(Document, "RenameFamilySymbol"))
                    {
                        // The family must carry the same sanitized name that CheckOrNewFamily
                        // searches for, or the next request would build it again.
                        Family.Name = GetFamilyName (Definition);

                        // First throws if the loaded family has no symbols.
                        ElementId FamilySymbolId = Family.GetFamilySymbolIds().First();

                        FamilySymbol = (FamilySymbol)Document.GetElement (FamilySymbolId);
                        FamilySymbol.Name = Family.Name;

                        Transaction.Commit();
                    }

                    TransactionStatus TransactionStatus = TransactionGroup.Assimilate();
                }

                return FamilySymbol;
            }
            else
            {
                // The as-cast yields null rather than throwing if the element is not a
                // FamilySymbol.
                ElementId FamilySymbolId = Family.GetFamilySymbolIds().First();

                return Document.GetElement (FamilySymbolId) as FamilySymbol;
            }
        }

        #endregion
        #region Non-Public Methods

        // Verify if a FamilySymbol exists for the AssetDefinition
        private bool CheckOrNewFamily (Document Document, AssetDefinition Definition, out Family Family)
        {
            string FamilyName = GetFamilyName (Definition);

            // Every family with the name is checked, and the first one whose first symbol holds
            // the same id wins; a family with the right name but a missing or different id is
            // ignored.
            var FamilyList = new FilteredElementCollector(Document).OfClass (typeof (Family)).Where (item => item.Name == FamilyName).ToList();

            if (FamilyList.Any())
            {
                foreach (Family Item in FamilyList)
                {
                    ElementId FamilySymbolId = Item.GetFamilySymbolIds().First();

                    if (MatchesAssetId ((FamilySymbol)Document.GetElement (FamilySymbolId), Definition.Id))
                    {
                        Family = Item;
                        return true;
                    }
                }
            }

            Family = null;

            return false;
        }

        // Create a new FamilySymbol for the AssetDefinition
        private Family CreateFamily (Document Document, AssetDefinition Definition)
        {
            // The mesh lives in BaseDocument, which is loaded as a nested family into
            // FamilyDocument and then closed without saving.
            Document BaseDocument = CreateBaseFamilyDocument (Document, Definition);
            Document FamilyDocument = m_FamilyDocumentFactory.CreateFamilyDocument (Document, PlantingTemplateName);

            Family BaseFamily = BaseDocument.LoadFamily (FamilyDocument);
            bool CloseResult = BaseDocument.Close (false);

            using (RevitTransaction Transaction = new RevitTransaction(FamilyDocument, "CreateBaseDocument"))
            {
                ElementId FamilySymbolId = BaseFamily.GetFamilySymbolIds().First();
                FamilySymbol FamilySymbol = (FamilySymbol)FamilyDocument.GetElement (FamilySymbolId);
                // Revit requires a symbol to be active before an instance of it can be created.
                FamilySymbol.Activate();
                // One instance of the nested family at the origin, non-structural, gives the outer
                // family its geometry.
                FamilyInstance FamilyInstance = FamilyDocument.FamilyCreate.NewFamilyInstance (new XYZ(), FamilySymbol, StructuralType.NonStructural);

                // The nested family's height is copied into the outer family's height and into a
                // separate length parameter, which GetPlacementTransform later divides by to get
                // the scale.
                double NativeHeight = FamilySymbol.get_Parameter (BuiltInParameter.FAMILY_HEIGHT_PARAM).AsDouble();
                FamilyParameter HeightParameter = FamilyDocument.FamilyManager.get_Parameter (BuiltInParameter.FAMILY_HEIGHT_PARAM);
                FamilyDocument.FamilyManager.Set (HeightParameter, NativeHeight);

                // The definition id is stored as text, which MatchesAssetId and TryGetAssetGuid
                // parse back into a Guid.
                FamilyParameter AssetGuidParameter = FamilyDocument.FamilyManager.AddParameter (EmbeddedStrings.GetString(23498), BuiltInParameterGroup.PG_GENERAL, ParameterType.Text, false);
                FamilyDocument.FamilyManager.Set (AssetGuidParameter, Definition.Id.ToString());

                FamilyParameter NativeHeightParameter = FamilyDocument.FamilyManager.AddParameter (EmbeddedStrings.GetString(23527), BuiltInParameterGroup.PG_GENERAL, ParameterType.Length, false);
                FamilyDocument.FamilyManager.Set (NativeHeightParameter, NativeHeight);

                Transaction.Commit();
            }

            // Loads the finished family into the project and closes the family document without
            // saving; the loaded Family is returned.
            Family Result = FamilyDocument.LoadFamily (Document, new FamilyLoadOptions());
            bool SaveResult = FamilyDocument.Close (false);

            return Result;
        }

        // Creates a new "basefamily-document" based on the asset definition
        private Document CreateBaseFamilyDocument (Document Document, AssetDefinition Definition)
        {
            Document BaseDocument = m_FamilyDocumentFactory.CreateFamilyDocument (Document, PlantingTemplateName);

            // Maps (x, y, z) to (x, -z, y) and divides by 0.3048 to turn metres into Revit's
            // internal feet; for example (1, 2, 3) gives about (3.281, -9.843, 6.562).
            XYZ[] Points = Definition.Outline.Points.Select (Point => new XYZ(Point.x, -Point.z, Point.y) / 0.3048f).ToArray();
            int[] TriangleIndices = Definition.Outline.TriangleIndices;
            // The height is the top of the mesh, which is the largest source y in feet; an empty
            // point list makes Max throw.
            double Height = Points.Max (Point => Point.Z);

            using (RevitTransaction Transaction = new RevitTransaction(BaseDocument, EmbeddedStrings.GetString(23718)))
            {
                ViewRegistry.Faces.Create (BaseDocument, Points, TriangleIndices, String.Format(EmbeddedStrings.GetString(23769), Definition.Name));

                FamilyParameter HeightParameter = BaseDocument.FamilyManager.get_Parameter (BuiltInParameter.FAMILY_HEIGHT_PARAM);
                // The family height is set to the mesh top, and CreateFamily later reads this
                // value as the native height.
                BaseDocument.FamilyManager.Set (HeightParameter, Height);

                Transaction.Commit();
            }

            return BaseDocument;
        }

        // Eltador specific family naming scheme
        private string GetFamilyName (AssetDefinition Definition)
        {
            // Both the search and the rename use this result, so any change here must keep them
            // equal.
            return String.Format("{0}", DocumentHelper.RemoveInvalidChars(Definition.Name));
        }

        /// <summary>
        /// Returns false when the parameter is missing, empty or unparsable, and otherwise compares
        /// the parsed id with SymbolID.
        /// </summary>
        internal static bool MatchesAssetId (FamilySymbol FamilySymbol, Guid SymbolID)
        {
            string GuidString;
            if (FamilySymbol.TryGetStringParameter(EmbeddedStrings.GetString(23498), out GuidString))
            {
                Guid OtherID;
                if (Guid.TryParse (GuidString, out OtherID))
                    return OtherID == SymbolID;
            }

            return false;
        }

        #endregion
    }
}
