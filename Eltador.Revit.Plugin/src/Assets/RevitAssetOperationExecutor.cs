/*
 * Applies a batch of create, delete and modify operations on assets to a Revit document. The batch
 * entry point makes the view active when it can, opens one transaction group and routes each
 * operation by type to a handler that opens and commits its own transaction. A failure is recorded
 * for that operation and does not stop the batch. Create and modify both go through Transform,
 * which splits the incoming matrix into a position, a rotation about the vertical axis and a
 * height factor. It then moves and rotates the instance and switches it to a type whose height
 * parameter matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Localization;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using GlmSharp;
using View3D = Autodesk.Revit.DB.View3D;
using Family = Autodesk.Revit.DB.Family;

namespace Eltador.Revit.Plugin.Assets;

public class RevitAssetOperationExecutor
{
    /// <summary>
    /// Tolerance for comparing height parameter values. Types whose heights differ by less than
    /// this count as having the same height.
    /// </summary>
    private const double AllowedHeightEpsilon = 0.001;
    /// <summary>
    /// Upper bound on a scaled height. SetScale throws above it instead of creating a type.
    /// </summary>
    internal const double MaxHeightInFeet = 30000.0;

    private readonly IEltadorAssetFamilyCreator _assetCreator;
    private readonly UIApplication _application;
    private readonly EltadorAssetManager _assetManager;

    public RevitAssetOperationExecutor(
        IEltadorAssetFamilyCreator assetCreator,
        UIApplication application,
        EltadorAssetManager assetManager)
    {
        this._assetCreator = assetCreator;
        this._application = application;
        this._assetManager = assetManager;
    }

    public AssetOperationResult[] Execute(
        IProgress<int> progress,
        View3D view,
        ICadAssetOperation[] operations,
        FlatWorldContext worldContext)
    {
        // Results are added in operation order, so result i belongs to operations[i].
        var results = new List<AssetOperationResult>(operations.Length);
        SetActiveViewIfPossible(view);
        using var transactionGroup = new TransactionGroup(view.Document);
        transactionGroup.Start(Eltador.Localization.Assets.Modification_ModifyAssets_Title);
        foreach (var operation in operations)
        {
            // Each operation is isolated: an exception is stored as that operation's result and
            // the loop goes on to the next operation.
            try
            {
                this.Execute(view, operation, worldContext);
                results.Add(AssetOperationResult.Success);
            }
            catch (Exception ex)
            {
                results.Add(AssetOperationResult.Exception(ex));
            }

            // Reports how many operations have been handled so far, whether they succeeded or
            // failed. For example, it reports 3 after the third operation.
            progress?.Report(results.Count);
        }

        // Merges the transactions committed during the batch, so the whole batch shows up as a
        // single undoable step.
        transactionGroup.Assimilate();

        return results.ToArray();
    }

    public void Execute(View3D view, ICadAssetOperation operation, FlatWorldContext worldContext)
    {
        switch (operation)
        {
            case CreateOperation createOperation:
                this.Create(view, createOperation);
                break;
            case DeleteOperation deleteOperation:
                Delete(view.Document, deleteOperation, worldContext);
                break;
            case ModifyOperation modifyOperation:
                this.Modify(view.Document, modifyOperation, worldContext);
                break;
            default:
                // An unknown operation type throws here. In the batch path this becomes an
                // Exception result for that operation.
                throw new ArgumentOutOfRangeException(nameof(operation));
        }
    }

    internal ElementId Create(View3D view, CreateOperation createOperation)
    {
        Document document = view.Document;
        // The returned value is a family type: it is activated below and passed to
        // NewFamilyInstance. It is fetched and prepared before the transaction opens.
        var assetFamily = this._assetCreator.CreateOrGetAssetFamily(document, createOperation.Asset);

        this._assetCreator.EnsureParametricOptionsParameterExists(assetFamily);

        using var transaction = new SafeTransaction(document, "Create asset");

        // A family type must be active before an instance of it can be placed.
        if (!assetFamily.IsActive)
        {
            assetFamily.Activate();
        }

        // The instance is placed at the origin with no level. Transform then moves it by the
        // difference to the target position, rotates it and scales it.
        XYZ dummyPosition = XYZ.Zero;
        var instance = document.Create.NewFamilyInstance(dummyPosition, assetFamily, null, StructuralType.NonStructural);

        Transform(instance, createOperation.Transformation);

        // Gives the new instance the view's phase as its created phase.
        SetParametersAsIfCreatedWithActiveView(view, instance);

        this._assetManager.WriteParametricOptions(instance, createOperation.ParametricOptionsData);

        transaction.Commit();

        return instance.Id;
    }

    internal void Modify(
        Document document,
        ModifyOperation modifyOperation,
        FlatWorldContext worldContext)
    {
        // The asset instance id is mapped back to its tree path, whose leaf holds the Revit
        // element id.
        ElementId assetId = GetAssetElementId(worldContext.ReverseMapInstanceId(modifyOperation.AssetInstanceId));

        // The cast throws if the element is not a family instance.
        FamilyInstance instanceToChange = (FamilyInstance)document.GetElement(assetId);

        this._assetCreator.EnsureParametricOptionsParameterExists(instanceToChange.Symbol);

        using (SafeTransaction transaction = new SafeTransaction(document, "Transform asset"))
        {
            Transform(instanceToChange, modifyOperation.Transformation);

            this._assetManager.WriteParametricOptions(instanceToChange, modifyOperation.ParametricOptionsData);

            transaction.Commit();
        }
    }

    internal static void Delete(
        Document document,
        DeleteOperation deleteOperation,
        FlatWorldContext worldContext)
    {
        using SafeTransaction transaction = new SafeTransaction(document, "Delete Asset");
        ElementId assetId = GetAssetElementId(worldContext.ReverseMapInstanceId(deleteOperation.AssetInstanceId));
        document.Delete(assetId);
        transaction.Commit();
    }

    private static ElementId GetAssetElementId(TreePath treePath)
    {
        // Only the leaf node of the path is inspected. Its Id must be an AssetId whose parent
        // export id wraps a Revit ElementId, or an ArgumentException is thrown.
        object associatedElement = treePath.PathFromRootToLeaf.Last().Id;
        if (associatedElement is AssetId assetUuid
            && assetUuid.ParentExportId.Id is ElementId elementId)
        {
            return elementId;
        }

        throw new ArgumentException("Path not pointing to a valid Eltador asset.", nameof(treePath));
    }

    internal static void Transform(FamilyInstance element, dmat4 transformation)
    {
        // The flip flags decide which matrix entries and signs give the rotation, because a
        // flipped instance's axes point the other way.
        var decomposed = Decompose(
            transformation,
            element.HandFlipped,
            element.FacingFlipped);

        if (element.Location is not LocationPoint location)
        {
            throw new InvalidOperationException(
                $"Cannot transform element with a location that is not of type \"{nameof(LocationPoint)}\".");
        }

        //gets the translation applied to the element
        XYZ relativeMovement = new XYZ(decomposed.Position.x, decomposed.Position.y, decomposed.Position.z) - location.Point;

        // Moving and rotating a location point are both relative, so the target position and angle
        // are turned into differences from the current ones.
        if (!location.Move(relativeMovement))
        {
            throw new ArgumentException("Cannot move element to desired destination.", nameof(transformation));
        }

        //gets the change in rotation that is to be applied to the element
        double relativeRotation = decomposed.Rotation - location.Rotation;

        // The rotation comes after the move, so the vertical axis passes through the new position
        // and the instance turns in place.
        Line verticalLine = Line.CreateUnbound(location.Point, XYZ.BasisZ);

        if (!location.Rotate(verticalLine, relativeRotation))
        {
            throw new ArgumentException("Cannot rotate element to desired angle.", nameof(transformation));
        }

        // Scaling is done by changing the instance's type, not the instance itself.
        SetScale(element, decomposed.ScalingFactor);
    }

    internal static DecomposedMatrix Decompose(dmat4 transformation, bool isHandFlipped, bool isFacingFlipped)
    {
        // The translation column is mapped back through the inverse world transformation into
        // Revit coordinates.
        dvec4 translation = RevitGeometryParser.InverseWorldTransformation * transformation.Column3;
        var position = translation.xyz;

        // The rotation is about the matrix axis with index 1. Entries with index 1 are never read,
        // so atan2 over the two other axes gives the angle.
        double rotation;

        if (isHandFlipped)
        {
            if (isFacingFlipped)
            {
                rotation = Math.Atan2(-transformation.m20, -transformation.m00);
            }
            else
            {
                rotation = Math.Atan2(transformation.m02, -transformation.m00);
            }
        }
        else
        {
            if (isFacingFlipped)
            {
                rotation = Math.Atan2(-transformation.m02, transformation.m00);
            }
            else
            {
                rotation = Math.Atan2(transformation.m20, transformation.m00);
            }
        }

        // The factor is read from the diagonal entry of that same axis, which a rotation about it
        // leaves unchanged. Scaling along the other axes is not read.
        double scaling = transformation.m11;

        return new DecomposedMatrix
        {
            Position = position,
            Rotation = rotation,
            ScalingFactor = scaling,
        };
    }

    internal class DecomposedMatrix
    {
        public dvec3 Position { get; init; }
        public double Rotation { get; set; }
        public double ScalingFactor { get; set; }
    }

    private static void SetScale(FamilyInstance element, double factor)
    {
        FamilySymbol familySymbol = element.Symbol;

        Parameter heightParameter = familySymbol.LookupParameter(EltadorAssetFamilyCreator.HeightParameterName);
        if (heightParameter == null)
        {
            throw new InvalidOperationException($"Asset's symbol does not have parameter \"{EltadorAssetFamilyCreator.HeightParameterName}\"");
        }

        // The factor is applied to the current type's height. For example, a 10 ft type with a
        // factor of 1.5 asks for 15 ft.
        double desiredHeight = heightParameter.AsDouble() * factor;
        if (desiredHeight > MaxHeightInFeet)
        {
            throw new InvalidOperationException($"Requested height is larger than the limit of {MaxHeightInFeet}\"");
        }

        // If the desired height is within AllowedHeightEpsilon of the current height, the instance
        // keeps its type.
        if (HasHeight(familySymbol, desiredHeight))
        {
            return;
        }

        // Otherwise an existing type of the same family with that height is reused before a new
        // one is made.
        var symbolWithDesiredscale = FindOfHeight(familySymbol.Family, desiredHeight);
        if (symbolWithDesiredscale == null)
        {
            // The new type is a duplicate of the current one under an unused name, and only its
            // height parameter is changed.
            string newName = GenerateAvailableName(familySymbol.Family, familySymbol.Name);
            FamilySymbol duplicatedSymbol = (FamilySymbol)familySymbol.Duplicate(newName);
            duplicatedSymbol.LookupParameter(EltadorAssetFamilyCreator.HeightParameterName).Set(desiredHeight);

            element.Symbol = duplicatedSymbol;
        }
        else
        {
            element.Symbol = symbolWithDesiredscale;
        }
    }

    private static bool HasHeight(FamilySymbol familySymbol, double height)
    {
        Parameter parameter = familySymbol.LookupParameter(EltadorAssetFamilyCreator.HeightParameterName);

        // A parameter with no value never matches any height.
        if (!parameter.HasValue)
        {
            return false;
        }

        double value = parameter.AsDouble();
        return Math.Abs(height - value) < AllowedHeightEpsilon;
    }

    private static FamilySymbol FindOfHeight(Family family, double height)
    {
        Document document = family.Document;
        foreach (var symbolId in family.GetFamilySymbolIds())
        {
            FamilySymbol symbol = (FamilySymbol)document.GetElement(symbolId);

            // Returns the first matching type in the family's id order and skips ids that resolve
            // to no element.
            if (symbol is not null && HasHeight(symbol, height))
            {
                return symbol;
            }
        }

        return null;
    }

    private static string GenerateAvailableName(Family family, string nameHint)
    {
        string generalName;
        int startId;

        int lastSpaceIndex = nameHint.LastIndexOf(' ');

        // A number after the last space is treated as a counter. For example, "Chair 3" gives the
        // base "Chair" and the first candidate "Chair 4". "Type A" has no number, so its
        // candidates start at "Type A 2".
        if (lastSpaceIndex >= 0 && int.TryParse(nameHint.Substring(lastSpaceIndex + 1), out int hintNumber))
        {
            generalName = nameHint.Substring(0, lastSpaceIndex);
            startId = hintNumber + 1;
        }
        else
        {
            generalName = nameHint;
            //name-free symbols start from id 2 (assumes no renaming of builtin types)
            startId = 2;
        }

        // Names of the family's existing types. Candidates count upward until one is not in this
        // set.
        var existingNames = new HashSet<string>(family.GetFamilySymbolIds()
            .Select(x => family.Document.GetElement(x))
            .Cast<FamilySymbol>()
            .Where(x => x is not null)
            .Select(x => x.Name));

        string suscribedName;
        do
        {
            suscribedName = $"{generalName} {startId++}";
        }
        while (existingNames.Contains(suscribedName));

        return suscribedName;
    }

    private void SetActiveViewIfPossible(View3D view)
    {
        UIDocument activeDocument = this._application.ActiveUIDocument;
        // The active view is switched only when the active UI document holds the same document as
        // the view; otherwise nothing changes.
        if (Equals(activeDocument.Document, view.Document))
        {
            activeDocument.ActiveView = view;
        }
    }

    private void SetParametersAsIfCreatedWithActiveView(View3D supposedActiveView, FamilyInstance assetFamilyInstance)
    {
        // The view's phase parameter supplies the phase that becomes the instance's created phase.
        ElementId basePhaseId = supposedActiveView
            .get_Parameter(BuiltInParameter.VIEW_PHASE)
            .AsElementId();

        assetFamilyInstance.CreatedPhaseId = basePhaseId;
    }
}
