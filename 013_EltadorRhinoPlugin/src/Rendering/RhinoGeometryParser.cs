/*
 * Converts Rhino render change-queue meshes and mesh instances into the exported-world model.
 * ParseMeshDefinition produces, for each mesh, either one definition that wraps an asset or one
 * single-face definition per submesh. TryParseMeshInstance then looks up those arrays by mesh id
 * and picks an entry by the instance's mesh index. CreateEmptyRoot builds the root node, whose
 * transform scales model units to meters and swaps Rhino's axes, while GetTransformation gives
 * asset content the reverse rotation. When objects move, ChangeInstancesTransforms swaps in their
 * new matrices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Rhino.Plugin.Assets;
using GlmSharp;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render.ChangeQueue;
using Mesh = Rhino.Render.ChangeQueue.Mesh;
using MeshFace = Rhino.Geometry.MeshFace;

namespace Eltador.Rhino.Plugin.Rendering;

public class RhinoGeometryParser
{
    /// <summary>
    /// The columns are the images of the Rhino axes, so a point (x, y, z) becomes (x, z, -y) and
    /// Rhino's Z axis turns into the Y axis.
    /// </summary>
    public static dmat3 WorldRotation              { get; } = new(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);
    public static dmat4 WorldTransformation        { get; } = new(WorldRotation);
    /// <summary>
    /// The rotation is orthonormal, so its transpose is its inverse.
    /// </summary>
    public static dmat4 InverseWorldTransformation { get; } = new(WorldRotation.Transposed);

    /// <summary>
    /// Splits each face into triangles: a quad A, B, C, D with indices 0, 1, 2, 3 gives 0, 1, 2 and
    /// 0, 2, 3. The capacity of six per face is the bound for a mesh made only of quads.
    /// </summary>
    private static int[] GetTriangleIndices(global::Rhino.Geometry.Mesh mesh)
    {
        var indices = new List<int>(mesh.Faces.Count * 6);
        foreach (MeshFace face in mesh.Faces)
        {
            indices.AddRange(new[] { face.A, face.B, face.C });
            if (face.IsQuad)
                indices.AddRange(new[] { face.A, face.C, face.D });
        }

        return indices.ToArray();
    }

    /// <summary>
    /// We need to scale the perspective transformation to meters and transform it from right-handed -> left-handed
    /// </summary>
    public static dmat4 GetWorldTransformation(UnitSystem modelUnitSystem)
    {
        // For a millimeter model the factor is 0.001, so a point 1000 units up Rhino's Z axis ends
        // at 1 on the Y axis. The scale is uniform, so its order against the rotation does not
        // change the result.
        return dmat4.Scale(RhinoMath.UnitScale(modelUnitSystem, UnitSystem.Meters)) * WorldTransformation;
    }

    /// <summary>
    /// Rhino assets, i.e. extrusion trees or entourage, have their own internal transformation matrix
    /// To get the fully correct transformation we do need to include their internal scaling factor that is part of the custom data
    /// </summary>
    public static dmat4 GetTransformation(RhinoObject obj, double fallbackScaling)
    {
        // Only mesh objects get the asset matrix; any other object yields identity.
        if (obj is MeshObject meshObject)
        {
            double assetScale = EltadorAssetManager.GetUnitScalingFactor(meshObject) ?? fallbackScaling;
            // This rotation is the transpose of WorldRotation, so it undoes the root's axis swap
            // for the asset content. The asset manager's factor is used when present, and the
            // fallback only when it returns null.
            return new dmat4(dvec3.UnitX, dvec3.UnitZ, -dvec3.UnitY) * dmat4.Scale(assetScale);
        }

        return dmat4.Identity;
    }

    public ExportedModelDefinition[] ParseMeshDefinition(Mesh                    mesh,
                                                         UnitSystem              documentUnit)
    {
        using RhinoObject? renderingObject = mesh.Object;
        if (TryParseAsset(mesh.Id(), renderingObject, documentUnit, out ExportedModelDefinition? definition))
        {
            return new[] { definition };
        }
        
        global::Rhino.Geometry.Mesh[] submeshes = mesh.GetMeshes();
        // The position i becomes the SubMeshId index, and it matches the MeshIndex that
        // TryParseMeshInstance uses to pick from the returned array.
        return submeshes.Select((submesh, i) => ParseGeometry(mesh.Id(), i, submesh)).ToArray();
    }

    public bool TryParseMeshInstance(MeshInstance            meshInstance, 
                                     ObjectAttributes?       attributes,
                                     IReadOnlyDictionary<Guid, ExportedModelDefinition[]> meshDefinitions,
                                     ExtraMeshInstanceInformation meshInstanceExtraInfo,
                                     out ExportedModelInstance? instance)
    {
        // The mesh id must be present in meshDefinitions with a non-empty array. The flag is true
        // when the definitions come from ParseGeometry, whose ids are SubMeshId values, and false
        // for an asset definition, whose id holds the plain mesh guid.
        bool isAssetSubmesh = meshDefinitions[meshInstance.MeshId].First().Id.Id is SubMeshId;
        // Asset definitions are one-element arrays, so rejecting a non-zero index here also keeps
        // the indexing below in range.
        if (!isAssetSubmesh && meshInstance.MeshIndex != 0)
        {
            // we ignore all instances of submeshes, Rhino already provides a transformation to all children
            instance = null;
            return false;
        }

        // Parametric options are read only for asset instances that have attributes; every other
        // instance carries an empty string.
        string paramOptionData = string.Empty;
        if (!isAssetSubmesh && attributes is not null)
            paramOptionData = EltadorAssetManager.ReadParametricOptions(attributes);

        // Both sides start from the instance material, and each side is overridden independently
        // by a non-empty id from the extra information.
        var frontMaterial = new ExportId(meshInstance.MaterialId);
        var backMaterial  = frontMaterial;

        // from Rhino.Render.ChangeQueue documentation
        // when creating new material, specify E.g. rdk:sys:simple:Standard instead of rdk:cnt:plain_color
        // the MeshInstance will return provided front and back material guids
        // custom material has to be checked for front and back face materials
        // those guids might be empty for non-custom material
        if (meshInstanceExtraInfo.FrontMaterialId != ExportId.Empty)
            frontMaterial = meshInstanceExtraInfo.FrontMaterialId;

        if (meshInstanceExtraInfo.BackMaterialId != ExportId.Empty)
            backMaterial = meshInstanceExtraInfo.BackMaterialId;

        // IsReadonly holds when the parent differs from the root, and the definition is chosen by
        // MeshIndex from the mesh's array.
        instance = new ExportedModelInstance
        {
            Id = new ExportId(new MeshInstanceId(meshInstance.InstanceId, meshInstance.ParentId)),
            Definition = meshDefinitions[meshInstance.MeshId][meshInstance.MeshIndex],
            FrontMaterial = frontMaterial,
            BackMaterial = backMaterial,
            IsVisible = true,
            IsLayerVisible = true,
            IsReadonly = meshInstance.ParentId != meshInstance.RootId, // it is part of an asset
            Transformation = meshInstance.Transform.ToGlm(),
            AssetParametricOptionsData = paramOptionData
        };
        return true;
    }
    
    /// <summary>
    /// The face's materials defer to the instance, so the same geometry can be reused with
    /// different materials.
    /// </summary>
    private ExportedModelDefinition ParseGeometry(Guid meshId, int meshIndex, global::Rhino.Geometry.Mesh submesh)
    {
        var id = new ExportId(new SubMeshId(meshId, meshIndex));
        vec3[] vertices = submesh.Vertices.Select(x => x.ToGlm()).ToArray();
        vec3[] normals = submesh.Normals.Select(x => x.ToGlm()).ToArray();
        // Texture coordinates are used only when there is exactly one per vertex. Otherwise, for
        // example with 8 vertices and 0 coordinates, eight zero UVs are written so the arrays keep
        // the same length.
        vec2[] uvs = submesh.TextureCoordinates.Count == submesh.Vertices.Count ? submesh.TextureCoordinates.Select(x => x.ToGlm()).ToArray()  : Enumerable.Repeat(vec2.Zero, submesh.Vertices.Count).ToArray();
        int[] indices = GetTriangleIndices(submesh);

        var face = new ExportedFace
        {
            Id = id,
            MaterialFront = ExportId.UseParentMaterial,
            MaterialBack  = ExportId.UseParentMaterial,
            Points = vertices,
            Normals = normals,
            UvsFront = uvs,
            TriangleIndices = indices,
            IsVisible = true,
            IsLayerVisible = true,
        };

        return new ExportedModelDefinition
        {
            Id = id,
            Content = new ExportedGeometry { Faces = new[] { face } },
        };
    }

    private bool TryParseAsset(Guid meshId, RhinoObject? rhinoObject, UnitSystem documentUnit, out ExportedModelDefinition? definition)
    {
        if (!EltadorAssetManager.TryGetAssetData(rhinoObject, out (Guid guid, Eltador.Cad.Assets.AssetSourceType type) data))
        {
            definition = null;
            return false;
        }

        var assetId = new ExportId(meshId);
        // This is the factor from meters to the document unit, for example 100 for centimeters;
        // GetTransformation uses it only when the asset carries no scaling factor of its own.
        double assetScale = RhinoMath.UnitScale(UnitSystem.Meters, documentUnit);
        // Wraps the asset as a definition with exactly one sub-instance whose definition holds the
        // ExportedAsset; IsAssetSubmesh checks for this shape.
        definition = new ExportedModelDefinition
        {
            Id = assetId,
            SubInstances = new[]
            {
                new ExportedModelInstance
                {
                    Id = assetId,
                    IsVisible = true,
                    IsLayerVisible = true,
                    Transformation = GetTransformation(rhinoObject, assetScale),
                    FrontMaterial = ExportId.Empty,
                    BackMaterial  = ExportId.Empty,
                    Definition = new ExportedModelDefinition
                    {
                        Id = new ExportId(("Asset", meshId)),
                        Content = new ExportedAsset{ Id = data.guid, Source = data.type},
                    },
                    IsReadonly = rhinoObject.IsReference, // it is part of an asset
                }
            },
        };
        return true;
    }

    /// <summary>
    /// The root contains only an empty lights container, and its transform carries the unit scaling
    /// and axis swap for everything below it.
    /// </summary>
    public ExportedModelInstance CreateEmptyRoot(UnitSystem modelUnitSystem)
    {
        var lightsNode = new ExportedModelInstance
        {
            Id = ExportId.SpecialLightsContainer,
            Definition = new ExportedModelDefinition
            {
                Id = ExportId.SpecialLightsContainer,
                SubInstances = new ExportedModelInstance[0],
            },
            Transformation = dmat4.Identity,
            IsVisible = true,
            IsLayerVisible = true,
        };

        return new ExportedModelInstance
        {
            Id = ExportId.SpecialRootInstance,
            Definition = new ExportedModelDefinition
            {
                Id = ExportId.SpecialRootDefinition,
                SubInstances = new[] { lightsNode },
            },
            Transformation = GetWorldTransformation(modelUnitSystem),
            IsVisible = true,
            IsLayerVisible = true,
        };
    }

    internal static bool IsAssetSubmesh(ExportedModelInstance instance)
    {
        return instance.Definition is {SubInstances.Length: 1} definition &&
               definition.SubInstances[0].Definition is {Content: ExportedAsset};
    }

    public bool ContainsAssetTransformations(Dictionary<ExportId, Transform> newTransforms, ExportedModelInstance[] instances)
    {
        // True when any instance both has a pending transform and wraps an asset; an empty array
        // gives false.
        return instances.Any(t => newTransforms.ContainsKey(t.Id) && IsAssetSubmesh(t));
    }

    /// <summary>
    /// Replaces the transformation of each instance whose id matches a moved object and writes the
    /// result back into the given array, which is also returned. IndexOf takes the first match, so
    /// with duplicate ids the first transform wins. The lookup is linear, so the cost grows with
    /// the number of instances times the number of transforms.
    /// </summary>
    public ExportedModelInstance[] ChangeInstancesTransforms(List<DynamicObjectTransform> objectTransforms, ExportedModelInstance[] instancesToChange)
    {
        var updatedAssetIds = objectTransforms.Select(x => new ExportId(new MeshInstanceId(x.MeshInstanceId))).ToList();
        for (var i = 0; i < instancesToChange.Length; i++)
        {
            int index = updatedAssetIds.IndexOf(instancesToChange[i].Id);
            if (index != -1)
                instancesToChange[i] = instancesToChange[i] with { Transformation = objectTransforms[index].Transform.ToGlm() };
        }

        return instancesToChange;
    }
}
