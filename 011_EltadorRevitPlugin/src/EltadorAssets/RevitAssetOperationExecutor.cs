/*
 * Applies create, delete and modify operations on Eltador assets to a Revit document through a 3D
 * view. The batch Execute makes the view active when it belongs to the active document, then runs
 * each operation in its own transaction inside one transaction group. It records success or the
 * caught exception for each operation, reports progress, and finally assimilates the group.
 * Transform relies on Decompose to split a matrix into a position, a rotation about the vertical
 * axis and a scale factor. Scale is applied by switching the instance to a family type of matching
 * height, and a type is duplicated when none matches.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Localization;
using Eltador.Revit.Plugin.Export;
using GlmSharp;
using static Eltador.Localization.Assets;
using Family = Autodesk.Revit.DB.Family;

namespace Eltador.Revit.Plugin.EltadorAssets
{
    public class RevitAssetOperationExecutor
    {
        /// <summary>
        /// Tolerance in feet used when comparing a type's height with a requested height.
        /// </summary>
        private const double AllowedHeightEpsilon = 0.001;
        /// <summary>
        /// Upper bound for a scaled height. SetScale throws when a request goes above it.
        /// </summary>
        internal const double MaxHeightInFeet = 30000.0;
        private readonly IEltadorAssetFamilyCreator _assetCreator;
        private readonly UIApplication _application;
        private readonly EltadorAssetManager _assetManager;

        public RevitAssetOperationExecutor(IEltadorAssetFamilyCreator assetCreator, UIApplication application,
            EltadorAssetManager assetManager)
        {
            _assetCreator = assetCreator;
            _application = application;
            _assetManager = assetManager;
        }

        public AssetOperationResult[] Execute(IProgress<int> progress, View3D view, ICadAssetOperation[] operations)
        {
            var results = new List<AssetOperationResult>(operations.Length);
            // This runs before the transaction group starts, and it only changes the UI when the
            // view's document is the active one.
            SetActiveViewIfPossible(view);
            using (var transactionGroup = new TransactionGroup(view.Document))
            {
                transactionGroup.Start(Modification_ModifyAssets_Title);
                foreach (var operation in operations)
                {
                    // Failures are caught per operation, so one bad operation does not stop the
                    // rest, and results keep the order of the operations.
                    try
                    {
                        Execute(view, operation);
                        results.Add(AssetOperationResult.Success);
                    }
                    catch (Exception e)
                    {
                        results.Add(AssetOperationResult.Exception(e));
                    }
                    if (progress != null)
                    {
                        // Reports the number of operations processed so far, for example 3 after
                        // the third one, not a percentage.
                        progress.Report(results.Count);
                    }
                }

                // Assimilate merges the committed inner transactions into a single undo entry that
                // carries the group's name.
                transactionGroup.Assimilate();
                return results.ToArray();
            }
        }

        public void Execute(View3D view, ICadAssetOperation operation)
        {
            switch (operation)
            {
                case CreateOperation createOperation:
                    Create(view, createOperation);
                    break;

                case DeleteOperation deleteOperation:
                    Delete(view.Document, deleteOperation);
                    break;

                case ModifyOperation modifyOperation:
                    Modify(view.Document, modifyOperation);
                    break;
                default:
                    // Unknown operation types throw here. In the batch overload, that throw
                    // becomes an exception result for the item.
                    throw new ArgumentOutOfRangeException(nameof(operation));
            }
        }

        internal ElementId Create(View3D view, CreateOperation createOperation)
        {
            var document = view.Document;
            var symbol = _assetCreator.CreateOrGetAssetFamily(document, createOperation.Asset);
            _assetCreator.EnsureParametricOptionsParameterExists(symbol);
            using (var transaction = new SafeTransaction(document, "Create asset"))
            {
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }

                // The instance is placed at the origin first, and Transform then moves, rotates
                // and rescales it to match the operation's matrix.
                var origin = XYZ.Zero;
                var instance = document.Create.NewFamilyInstance(origin, symbol, null, StructuralType.NonStructural);
                Transform(instance, createOperation.Transformation);
                SetParametersAsIfCreatedWithActiveView(view, instance);
                _assetManager.WriteParametricOptions(instance, createOperation.ParametricOptionsData);
                transaction.Commit();
                return instance.Id;
            }
        }

        internal void Modify(Document document, ModifyOperation modifyOperation)
        {
            // The tree path must end in an AssetId whose parent export id is a Revit ElementId,
            // and the element is cast directly to FamilyInstance.
            var id = GetAssetElementId(modifyOperation.TreePath);
            var instance = (FamilyInstance) document.GetElement(id);
            _assetCreator.EnsureParametricOptionsParameterExists(instance.Symbol);
            using (var transaction = new SafeTransaction(document, "Transform asset"))
            {
                Transform(instance, modifyOperation.Transformation);
                _assetManager.WriteParametricOptions(instance, modifyOperation.ParametricOptionsData);
                transaction.Commit();
            }
        }

        internal static void Delete(Document document, DeleteOperation deleteOperation)
        {
            using (var transaction = new SafeTransaction(document, "Delete Asset"))
            {
                // The id is resolved inside the transaction, so an invalid path throws before
                // anything is deleted or committed.
                var id = GetAssetElementId(deleteOperation.TreePath);
                document.Delete(id);
                transaction.Commit();
            }
        }


        private static ElementId GetAssetElementId(TreePath treePath)
        {
            // Only the last node of the path is inspected. For example, a leaf AssetId whose
            // parent export id is ElementId 42 returns 42, and any other leaf throws
            // ArgumentException.
            if (treePath.PathFromRootToLeaf.Last().Id is AssetId assetId &&
                assetId.ParentExportId.Id is ElementId elementId) return elementId;
            throw new ArgumentException("Path not pointing to a valid Eltador asset.", nameof(treePath));
        }

        internal static void Transform(FamilyInstance element, dmat4 transformation)
        {
            // The flip flags are read from the element, so the rotation angle is computed from the
            // matrix entries that match its mirrored axes.
            var decomposedMatrix = Decompose(transformation, element.HandFlipped, element.FacingFlipped);
            var location = element.Location as LocationPoint;
            if (location == null)
            {
                throw new InvalidOperationException(
                    "Cannot transform element with a location that is not of type \"LocationPoint\".");
            }

            // LocationPoint.Move takes a displacement, so the move is the target position minus
            // the current point.
            var movement = new XYZ(decomposedMatrix.Position.x, decomposedMatrix.Position.y,
                decomposedMatrix.Position.z) - location.Point;

            if (!location.Move(movement))
            {
                throw new ArgumentException("Cannot move element to desired destination.", nameof(transformation));
            }

            // Rotation is applied relatively too. For example, a current rotation of 0.5 rad and a
            // target of 1.2 rad give a 0.7 rad turn about a vertical line through the point just
            // moved to.
            var angleDifference = decomposedMatrix.Rotation - location.Rotation;
            var line = Line.CreateUnbound(location.Point, XYZ.BasisZ);
            if (!location.Rotate(line, angleDifference))
            {
                throw new ArgumentException("Cannot rotate element to desired angle.", nameof(transformation));
            }

            // Scaling comes last, and it works by changing the instance's family type rather than
            // its geometry.
            SetScale(element, decomposedMatrix.ScalingFactor);
        }

        /// <summary>
        /// Holds the output of Decompose: the position in Revit coordinates, the rotation in
        /// radians about Z, and a scale factor read from a single matrix entry.
        /// </summary>
        internal class DecomposedMatrix
        {
            public dvec3 Position { get; init; }
            public double Rotation { get; set; }
            public double ScalingFactor { get; set; }
        }

        internal static DecomposedMatrix Decompose(dmat4 transformation, bool isHandFlipped, bool isFacingFlipped)
        {
            // The translation column is mapped back by the inverse world transformation before it
            // is used as a position.
            var position = (RevitGeometryParser.InverseWorldTransformation * transformation.Column3).xyz;
            // Each flip state picks different matrix entries and signs for Atan2. For example,
            // when unflipped with m00 = 0 and m20 = 1, the result is Atan2(1, 0) = pi/2.
            var rotation = (isHandFlipped, isFacingFlipped) switch
            {
                (false, false) => Math.Atan2(transformation.m20, transformation.m00),
                (false, true) => Math.Atan2(-transformation.m02, transformation.m00),
                (true, false) => Math.Atan2(transformation.m02, -transformation.m00),
                (true, true) => Math.Atan2(-transformation.m20, -transformation.m00)
            };
            // Only the m11 entry serves as the scale factor, so for example m11 = 2 doubles the
            // height.
            var factor = transformation.m11;

            return new DecomposedMatrix {Position = position, Rotation = rotation, ScalingFactor = factor};
        }

        private static void SetScale(FamilyInstance element, double factor)
        {
            var symbol = element.Symbol;
            // The base height is read from the instance's current type, not from the instance
            // itself.
            var heightParameter = symbol.LookupParameter("EltadorNativeAssetHeight");
            if (heightParameter == null)
            {
                throw new InvalidOperationException(
                    "Asset's symbol does not have parameter \"EltadorNativeAssetHeight\"");
            }

            var currentHeight = heightParameter.AsDouble();
            // For example, a 3 ft base height with factor 1.5 asks for 4.5 ft, while factor 20000
            // on 3 ft exceeds the 30000 ft limit and throws.
            var desiredHeight = currentHeight * factor;
            if (desiredHeight > MaxHeightInFeet)
            {
                throw new InvalidOperationException(
                    $"Requested height is larger than the limit of {MaxHeightInFeet}\"");
            }

            // Nothing changes when the current type already has the requested height within 0.001
            // ft.
            if (HasHeight(symbol, desiredHeight)) return;

            // An existing type of the same family with a matching height is reused before any new
            // type is created.
            var symbolOfRightScale = FindOfHeight(symbol.Family, desiredHeight);
            if (symbolOfRightScale == null)
            {
                var newSymbolName = GenerateAvailableName(symbol.Family, symbol.Name);
                var duplicate = (FamilySymbol) symbol.Duplicate(newSymbolName);
                // The duplicate's height is written to the casework height parameter, which is the
                // same parameter HasHeight compares.
                duplicate.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT).Set(desiredHeight);
                element.Symbol = duplicate;
            }
            else
            {
                element.Symbol = symbolOfRightScale;
            }
        }

        private static bool HasHeight(FamilySymbol familySymbol, double height)
        {
            var parameter = familySymbol.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
            // A type with no value in this parameter never counts as a match.
            if (!parameter.HasValue) return false;
            var symbolHeight = parameter.AsDouble();
            return Math.Abs(height - symbolHeight) < AllowedHeightEpsilon;
        }

        private static FamilySymbol FindOfHeight(Family family, double height)
        {
            var document = family.Document;
            foreach (var symbolId in family.GetFamilySymbolIds())
            {
                var symbol = (FamilySymbol) document.GetElement(symbolId);
                if (symbol != null && HasHeight(symbol, height)) return symbol;
            }

            return null;
        }

        private static string GenerateAvailableName(Family family, string nameHint)
        {
            string baseName;
            int index;
            // A trailing number after the last space is continued, so "Chair 3" tries "Chair 4"
            // first, while "Chair" tries "Chair 2". The loop keeps incrementing until it finds a
            // name no type in the family uses.
            var lastWhiteSpaceIndex = nameHint.LastIndexOf(' ');
            if (lastWhiteSpaceIndex >= 0 &&
                int.TryParse(nameHint.Substring(lastWhiteSpaceIndex + 1), out var hintIndex))
            {
                baseName = nameHint.Substring(0, lastWhiteSpaceIndex);
                index = hintIndex + 1;
            }
            else
            {
                baseName = nameHint;
                index = 2;
            }

            // Collects the names of the family's current types, so names already taken are
            // skipped.
            var existingTypeNames = new HashSet<string>(family.GetFamilySymbolIds()
                .Select(family.Document.GetElement)
                .Cast<FamilySymbol>()
                .Where(x => x != null)
                .Select(x => x.Name));
            string result;
            do
            {
                result = $"{baseName} {index++}";
            } while (existingTypeNames.Contains(result));

            return result;
        }

        private void SetActiveViewIfPossible(View3D view)
        {
            var uiDocument = _application.ActiveUIDocument;
            // Views of other documents are left alone, and the UI stays as it was.
            if (Equals(uiDocument.Document, view.Document))
                uiDocument.ActiveView = view;
        }

        // Workaround for not setting active view with external api
        private void SetParametersAsIfCreatedWithActiveView(View3D supposedActiveView, FamilyInstance assetFamilyInstance)
        {
            // The view's phase is copied onto the instance as its created phase.
            var id = supposedActiveView.get_Parameter(BuiltInParameter.VIEW_PHASE).AsElementId();
            assetFamilyInstance.CreatedPhaseId = id;
        }
    }
}
