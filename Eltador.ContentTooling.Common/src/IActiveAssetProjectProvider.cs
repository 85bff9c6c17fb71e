namespace Eltador.ContentTooling.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using static Eltador.ContentTooling.Common.IO.ModelImport.ModelImportConflict;
    using Eltador.FileFormats;

    /// <summary>
    /// Methods to handle different tasks in a specific asset project
    /// </summary>
    public interface IActiveAssetProjectProvider
    {
        /// <summary>
        /// Event raised when the active project changed due to an uploaded or opened asset project
        /// </summary>
        event EventHandler<EventArgs> ActiveProjectChanged;

        /// <summary>
        /// Event raised when the asset project has been modified.
        /// </summary>
        event EventHandler<AssetProjectModifiedEventArgs> ActiveProjectModified;

        /// <summary>
        /// The currently active project
        /// </summary>
        AssetProject ActiveProject { get; }

        /// <summary>
        /// Sets the active asset project
        /// </summary>
        /// <param name="assetProject">The asset project</param>
        void SetActiveProject(AssetProject assetProject);

        /// <summary>
        /// The asset project id
        /// </summary>
        Guid ProjectId { get; }

        /// <summary>
        /// Provides the comment of the asset project
        /// </summary>
        /// <returns>The comment</returns>
        string GetComment();

        /// <summary>
        /// Sets a comment to the asset project
        /// </summary>
        /// <param name="comment">The comment</param>
        void SetComment(string comment);

        /// <summary>
        /// Provides the encryption flag of the asset project
        /// </summary>
        /// <returns>The encryption flag</returns>
        bool GetIsMaterialEncryptionActive();

        /// <summary>
        /// Sets the encryption flag of the asset project
        /// </summary>
        /// <param name="encryptMaterial">The encryption flag</param>
        void SetIsMaterialEncryptionActive(bool encryptMaterial);


        /// <summary>
        /// Returns the source model
        /// </summary>
        /// <returns>The gltf data of the source model</returns>
        GltfData GetSourceModel();

        /// <summary>
        /// Imports source model to the active asset project
        /// </summary>
        /// <param name="sourceModelFilename">The gltf/glb filename of the source model</param>
        /// <param name="modelImportConflictResolution">The model import conflict resolution handler</param>
        void ImportSourceModel(string sourceModelFilename, ModelImportConflictResolutionHandler modelImportConflictResolution = null);

        /// <summary>
        /// Returns the collision model
        /// </summary>
        /// <returns>The gltf data of the collision model</returns>
        GltfData GetCollisionModel();

        /// <summary>
        /// Imports collision model to the active asset project
        /// </summary>
        /// <param name="collisionModelFilename">The gltf/glb filename of the collision model</param>
        void ImportCollisionModel(string collisionModelFilename);

        /// <summary>
        /// Removes the collision model from the active asset project
        /// </summary>
        void ClearCollisionModel();

        /// <summary>
        /// Checks if asset project has materials
        /// </summary>
        bool HasMaterials { get; }

        /// <summary>
        /// Provides all material packages of active asset project
        /// </summary>
        /// <returns>A collection of all material packages</returns>
        ICollection<AssetMaterialPackage> GetMaterialPackages();

        /// <summary>
        /// Returns asset material package by material name
        /// </summary>
        /// <param name="materialName">Name of the searched material</param>
        /// <param name="materialPackage">The output of the material package object</param>
        /// <returns>search was successful</returns>
        bool TryGetMaterialPackageByName(string materialName, out AssetMaterialPackage materialPackage);

        /// <summary>
        /// Update the active asset projects asset material package
        /// </summary>
        /// <param name="assetMaterialPackage">the updated material object</param>
        /// <returns>update was successful</returns>
        bool TryUpdateMaterialPackage(AssetMaterialPackage assetMaterialPackage);


        /// <summary>
        /// Returns the scaling factor of the source model
        /// </summary>
        /// <returns>The scaling factor</returns>
        float GetScalingFactor();

        /// <summary>
        /// Sets the scaling factor of the source model
        /// </summary>
        /// <param name="scalingFactor">The scaling factor</param>
        void SetScalingFactor(float scalingFactor);

        /// <summary>
        /// Returns the up axis of the source model
        /// </summary>
        /// <returns>The up axis</returns>
        Axis GetUpAxis();

        /// <summary>
        /// Sets the up axis for the source model
        /// </summary>
        /// <param name="upAxis">The up axis</param>
        void SetUpAxis(Axis upAxis);

        /// <summary>
        /// Checks if asset project has custom thumbnail
        /// </summary>
        bool HasThumbnail { get; }

        /// <summary>
        /// Returns the thumbnail
        /// </summary>
        /// <returns>The stream of the thumbnail</returns>
        Stream GetThumbnail();

        /// <summary>
        /// Returns the thumbnail configuration
        /// </summary>
        /// <returns>The thumbnail configuration</returns>
        ThumbnailConfiguration GetThumbnailConfiguration();

        /// <summary>
        /// Sets the thumbnail to the asset project
        /// </summary>
        /// <param name="thumbnailConfiguration">The thumbnail configuration</param>
        /// <param name="stream">The thumbnail stream</param>
        void SetThumbnail(ThumbnailConfiguration thumbnailConfiguration, Stream stream);

        /// <summary>
        /// Gets a list of attachments
        /// </summary>
        /// <returns>List of attachments</returns>
        IEnumerable<AssetAttachment> GetAttachments();

        /// <summary>
        /// Add attachment to asset project
        /// </summary>
        /// <param name="attachment">The attachment object containing the path</param>
        void AddAttachment(AssetAttachment attachment);

        /// <summary>
        /// Remove attachment from asset project
        /// </summary>
        /// <param name="attachment"> The attachment to remove</param>
        void RemoveAttachment(AssetAttachment attachment);

        /// <summary>
        /// Causes the output of the asset project to be regenerated, only if a change in the source model is detected.
        /// </summary>
        /// <param name="causedBy">Tell which part of the asset project has changed. If null, a change in the source model is assumed.</param>
        void RegenerateOutput(ModificationArea? causedBy = null);
    }
}
