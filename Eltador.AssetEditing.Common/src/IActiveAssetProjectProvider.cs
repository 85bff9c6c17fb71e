/*
 * Declares the gateway to the currently active asset project. It exposes the project itself, an
 * event for switching projects and an event for edits to the active one. It also offers paired
 * getters and setters for its settings, such as comment, material encryption, scaling factor and
 * up axis. Further members import or clear source and collision models and manage material
 * packages, the thumbnail and attachments. Output regeneration can be tagged with the area that
 * caused it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eltador.AssetEditing.Common.IO;
using JetBrains.Annotations;

namespace Eltador.AssetEditing.Common
{
    public interface IActiveAssetProjectProvider
    {
        [NotNull]
        event EventHandler<EventArgs> ActiveProjectChanged;

        [NotNull]
        event EventHandler<AssetProjectModifiedEventArgs> ActiveProjectModified;

        [CanBeNull]
        AssetProject ActiveProject { get; }

        /// <summary>
        /// Passing null is allowed, matching the nullable ActiveProject.
        /// </summary>
        void SetActiveProject([JetBrains.Annotations.CanBeNull] AssetProject assetProject);

        Guid ProjectId { get; }

        string GetComment();
        void SetComment(string comment);

        bool GetIsMaterialEncryptionActive();
        void SetIsMaterialEncryptionActive(bool encryptMaterial);

        GltfData GetSourceModel();
        /// <summary>
        /// The conflict handler is optional and defaults to null.
        /// </summary>
        void ImportSourceModel([NotNull] string sourceModelFilename, ModelImportConflict.ModelImportConflictResolutionHandler modelImportConflictResolution = null);

        GltfData GetCollisionModel();
        void ImportCollisionModel([NotNull] string collisionModelFilename);
        void ClearCollisionModel();

        bool HasMaterials { get; }
        [NotNull]
        ICollection<AssetMaterialPackage> GetMaterialPackages();
        /// <summary>
        /// Follows the try pattern: returns whether a package with that name was found, and the out
        /// value may be null.
        /// </summary>
        bool TryGetMaterialPackageByName([NotNull] string materialName, [CanBeNull] out AssetMaterialPackage materialPackage);
        bool TryUpdateMaterialPackage([NotNull] AssetMaterialPackage assetMaterialPackage);

        float GetScalingFactor();
        void SetScalingFactor(float scalingFactor);

        Axis GetUpAxis();
        void SetUpAxis(Axis upAxis);

        bool HasThumbnail { get; }
        [CanBeNull]
        Stream GetThumbnail();
        [NotNull]
        ThumbnailConfiguration GetThumbnailConfiguration();
        void SetThumbnail([NotNull] ThumbnailConfiguration thumbnailConfiguration, [NotNull] Stream stream);

        [NotNull]
        IEnumerable<AssetAttachment> GetAttachments();
        void AddAttachment([NotNull] AssetAttachment attachment);
        void RemoveAttachment([NotNull] AssetAttachment attachment);

        /// <summary>
        /// causedBy is optional; null leaves the triggering area unspecified.
        /// </summary>
        void RegenerateOutput(ModificationArea? causedBy = null);
    }

    /// <summary>
    /// Names each part of a project that can change, for tagging what caused an output
    /// regeneration.
    /// </summary>
    public enum ModificationArea
    {
        SourceModel,
        CollisionModel,
        ScalingFactor,
        Thumbnail,
        Comment,
        Attachment,
        Output,
        Encryption,
        UpAxis
    }
}
