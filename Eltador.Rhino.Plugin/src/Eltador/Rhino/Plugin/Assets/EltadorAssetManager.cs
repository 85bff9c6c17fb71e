/*
 * Turns a PlaceableAsset into a Rhino block: a mesh in model units wrapped in an instance
 * definition, plus one instance translated to a picked point. Asset id, source and unit scale are
 * stored as user strings on the mesh geometry, and parametric options as a user string on the
 * instance's attributes; the read helpers parse them back. All document changes of one placement
 * share one undo record.
 */
namespace Eltador.Rhino.Plugin.Assets;

using System;
using System.Globalization;
using System.Linq;
using Cad.Assets;
using GlmSharp;
using Localization;
using Rendering;
using global::Rhino;
using global::Rhino.DocObjects;
using global::Rhino.Geometry;

public static class EltadorAssetManager
{
    private const string AssetIdKey = "Eltador.Asset.Id";
    private const string AssetSourceKey = "Eltador.Asset.Source";
    private const string AssetUnitScale = "Eltador.Asset.UnitScale";
    private const string AssetParametricOptionsKey = "Eltador.Asset.ParametricOptions";
    private const string RemoteSource = "REMOTE";
    private const string LocalSource = "LOCAL";
    /// <summary>
    /// Sentinel stored in place of null or empty options; ReadParametricOptions maps it back to
    /// null.
    /// </summary>
    private const string EmptyParametricOptionsString = "\x0003";
    private static string CreateUniqueDefinitionName(RhinoDoc doc, string assetName)
    {
        // A new cache is built on each call from the document's current definition names, so each
        // placement sees definitions added since the last one.
        return DefinitionNameCache.Create(doc).CreateUniqueName(assetName);
    }

    public static int CreateAssetDefinition(PlaceableAsset asset, string definitionName, RhinoDoc doc)
    {
        // create rhino mesh
        var mesh = new Mesh();
        // Factor from meters to the model's units, e.g. 1000 in a millimeter document.
        double scalingFactor = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
        // Maps asset (x, y, z) to Rhino (x, -z, y) and scales it, so (1, 2, 3) in a millimeter
        // document becomes (1000, -3000, 2000).
        mesh.Vertices.AddVertices(asset.Points.Select(point => new Point3d(new Vector3d(point.x, -point.z, point.y) * scalingFactor)));
        int[] triangleIndices = asset.TriangleIndices;
        // Indices are read as consecutive triples, each one triangle over the vertices added
        // above.
        for (var index = 0; index < triangleIndices.Length; index += 3)
            mesh.Faces.AddFace(triangleIndices[index], triangleIndices[index + 1], triangleIndices[index + 2]);
        mesh.SetUserString(AssetIdKey, asset.Id.ToString());
        mesh.SetUserString(AssetSourceKey, FormatAssetSource(asset.AssetSource));
        // Invariant culture keeps the stored factor parseable by GetUnitScalingFactor whatever the
        // user's locale.
        mesh.SetUserString(AssetUnitScale, scalingFactor.ToString(CultureInfo.InvariantCulture));
        
        // create definition from mesh
        var attributes = new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
        // With the base point at the origin, an instance's translation puts the asset's origin on
        // the target point.
        return doc.InstanceDefinitions.Add(
            definitionName,
            string.Empty,
            Point3d.Origin,
            mesh,
            attributes);
    }

    public static AssetPlacementResult CreateAssetInstance(
        PlaceableAsset asset, Point3d point, string parametricOptionsData)
    {
        try
        {
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;

            string definitionName = CreateUniqueDefinitionName(activeDoc, asset.Name);
            // The definition and the instance share one undo record; EndUndoRecord in finally
            // closes it even when a step throws.
            uint undoRecord = activeDoc.BeginUndoRecord(string.Format(Rhino.AssetPlacement_Creating_HelpText, definitionName));
            try
            {
                int definitionIndex = CreateAssetDefinition(asset, definitionName, activeDoc);
                var attributes = new ObjectAttributes();
                if (!WriteParametricOptions(attributes, parametricOptionsData))
                {
                    throw new InvalidOperationException("ParametricOptionsData could not be set.");
                }

                activeDoc.Objects.AddInstanceObject(definitionIndex, dmat4.Translate(point.X, point.Y, point.Z).ToTransform(), attributes);
            }
            finally
            {
                activeDoc.EndUndoRecord(undoRecord);
            }

            return AssetPlacementResult.CreateSucceeded();
        }
        catch (Exception e)
        {
            // Any exception from naming, creation or option writing is returned as a failed result
            // carrying its message instead of being thrown.
            return AssetPlacementResult.CreateFailed(message: e.Message);
        }
    }

    public static double? GetUnitScalingFactor(MeshObject assetMesh)
    {
        // Returns null when the key is missing or not a number, so callers can tell an unknown
        // scale from a stored factor.
        return double.TryParse(
            assetMesh.Geometry.GetUserString(AssetUnitScale),
            NumberStyles.Float, CultureInfo.InvariantCulture,
            out var factor)
            ? factor
            : null;
    }

    public static bool TryGetAssetData(RhinoObject obj, out (Guid id, AssetSourceType assetSource) assetData)
    {
        // Initialize assetData out var to default,
        // so if the method returns false, we don't have to care about the value assigned to assetData
        assetData = default;

        if (obj is not MeshObject mesh)
        {
            return false;
        }

        string rawAssetId = mesh.Geometry.GetUserString(AssetIdKey);
        // A non-empty source other than REMOTE or LOCAL makes ParseAssetSource throw instead of
        // returning false.
        string rawAssetSource = mesh.Geometry.GetUserString(AssetSourceKey);
        // The id is parsed straight into the out tuple; the source is still filled in when this
        // parse fails.
        bool validAssetId = Guid.TryParse(rawAssetId, out assetData.id);

        // If we don't know the asset source, assume remote.
        assetData.assetSource = string.IsNullOrEmpty(rawAssetSource)
            ? AssetSourceType.Remote
            : ParseAssetSource(rawAssetSource);

        return validAssetId;
    }

    public static string? ReadParametricOptions(ObjectAttributes objectAttributes)
    {
        string rawParametricOptions = objectAttributes.GetUserString(AssetParametricOptionsKey);
        // Only the sentinel becomes null; any other stored value is passed through unchanged.
        return rawParametricOptions == EmptyParametricOptionsString
            ? null
            : rawParametricOptions;
    }

    public static bool WriteParametricOptions(ObjectAttributes objectAttributes, string parametricOptionsData)
    {
        parametricOptionsData = string.IsNullOrEmpty(parametricOptionsData)
            ? EmptyParametricOptionsString
            : parametricOptionsData;

        return objectAttributes.SetUserString(AssetParametricOptionsKey, parametricOptionsData);
    }

    private static AssetSourceType ParseAssetSource(string source)
    {
        // Inverse of FormatAssetSource; both must keep the same string for each source.
        return source switch
        {
            RemoteSource => AssetSourceType.Remote,
            LocalSource => AssetSourceType.Local,
            _ => throw new ArgumentOutOfRangeException(nameof(source), source, null)
        };
    }

    private static string FormatAssetSource(AssetSourceType source)
    {
        return source switch
        {
            AssetSourceType.Remote => RemoteSource,
            AssetSourceType.Local => LocalSource,
            _ => throw new ArgumentOutOfRangeException(nameof(source), source, null)
        };
    }
}
