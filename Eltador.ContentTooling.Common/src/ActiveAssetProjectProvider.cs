/*
 * Holds the one asset project being edited and routes edits through it, raising
 * ActiveProjectModified with the area that changed so listeners can react. Getters and setters
 * read and write the project's ProjectInfo, ModelData, MetaData and Attachments directly. Model
 * imports are handed to the importer, and output building is handed to the generator. Assigning a
 * project raises ActiveProjectChanged only when the reference differs, then rebuilds the output if
 * a source model holds data. Most members dereference the project without a null check, so a
 * project must be set first; ProjectId, HasMaterials and HasThumbnail give defaults when none is
 * set.
 */
using Eltador.ContentTooling.Common.FileSystem;
using Eltador.ContentTooling.Common.IO;
using Eltador.ContentTooling.Common.IO.ModelImport;
using Eltador.FileFormats;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Eltador.ContentTooling.Common
{
    public class ActiveAssetProjectProvider : IActiveAssetProjectProvider
    {
        /// <summary>
        /// Performs model imports and collision clearing on the project; this class raises the
        /// matching event only after each call returns.
        /// </summary>
        private readonly SourceModelImporter _sourceModelImporter;
        private readonly AssetOutputGenerator _assetOutputGenerator;
        /// <summary>
        /// Backing field for ActiveProject; it is null until a project is set.
        /// </summary>
        private AssetProject _assetProject;

        public event EventHandler<EventArgs> ActiveProjectChanged;
        public event EventHandler<AssetProjectModifiedEventArgs> ActiveProjectModified;

        /// <summary>
        /// Lets subclasses raise the modified event, since a C# event can only be invoked from its
        /// declaring class.
        /// </summary>
        protected void RaiseActiveProjectModified(AssetProjectModifiedEventArgs e)
        {
            ActiveProjectModified?.Invoke(this, e);
        }

        public AssetProject ActiveProject
        {
            get => _assetProject;
            protected set
            {
                // Assigning the project that is already active returns early, so
                // ActiveProjectChanged fires only on an actual change.
                if (_assetProject == value)
                {
                    return;
                }

                _assetProject = value;

                ActiveProjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ActiveAssetProjectProvider(SourceModelImporter sourceModelImporter, AssetOutputGenerator assetOutputGenerator)
        {
            _sourceModelImporter = sourceModelImporter;
            _assetOutputGenerator = assetOutputGenerator;
        }


        public IEnumerable<AssetAttachment> GetAttachments()
        {
            // ToArray copies the values, so callers can keep enumerating while attachments are
            // added or removed.
            return _assetProject.Attachments.Values.ToArray();
        }

        public virtual void SetActiveProject(AssetProject assetProject)
        {
            ActiveProject = assetProject;

            // Output is rebuilt only when the source glTF has data, and the resulting Output event
            // follows ActiveProjectChanged.
            if (ActiveProject.ModelData.SourceGtlf?.Data != null)
            {
                RegenerateOutput();
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no project is set instead of throwing.
        /// </summary>
        public Guid ProjectId => _assetProject?.ProjectInfo.Id ?? Guid.Empty;
        public string GetComment()
        {
            return _assetProject.ProjectInfo.Comment;
        }

        public void SetComment(string comment)
        {
            _assetProject.ProjectInfo.Comment = comment;
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.Comment));
        }

        public bool GetIsMaterialEncryptionActive()
        {
            return _assetProject.ProjectInfo.IsMaterialEncryptionActive;
        }

        public void SetIsMaterialEncryptionActive(bool encryptMaterial)
        {
            _assetProject.ProjectInfo.IsMaterialEncryptionActive = encryptMaterial;
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.Encryption));
        }

        public GltfData GetSourceModel()
        {
            return _assetProject.ModelData.SourceGtlf;
        }

        public void ImportSourceModel(string sourceModelFilename, ModelImportConflict.ModelImportConflictResolutionHandler modelImportConflictResolution = null)
        {
            // The optional conflict handler is passed to the importer unchanged; if the import
            // throws, no SourceModel event is raised.
            _sourceModelImporter.ImportSourceModel(_assetProject, sourceModelFilename, modelImportConflictResolution);
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.SourceModel));
        }

        public GltfData GetCollisionModel()
        {
            return _assetProject.ModelData.PhysGtlf;
        }

        public void ImportCollisionModel(string collisionModelFilename)
        {
            _sourceModelImporter.ImportCollisionModel(_assetProject, collisionModelFilename);
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.CollisionModel));
        }

        public void ClearCollisionModel()
        {
            // Raises the same CollisionModel area as an import, so listeners must read
            // GetCollisionModel to tell clearing from importing.
            _sourceModelImporter.ClearCollisionModel(_assetProject);
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.CollisionModel));
        }

        public bool HasMaterials => _assetProject?.ModelData.MaterialPackages.Any() ?? false;

        public ICollection<AssetMaterialPackage> GetMaterialPackages()
        {
            // Unlike GetAttachments, this makes no copy before returning.
            return _assetProject.ModelData.MaterialPackages.Values;
        }

        public bool TryGetMaterialPackageByName(string materialName, out AssetMaterialPackage materialPackage)
        {
            // Lookup is by file name: "Wood" searches for "Wood.matpkg", compared
            // case-insensitively so "wood.MATPKG" also matches; the first match wins.
            var expectedFileName = materialName + ".matpkg";
            materialPackage =
                GetMaterialPackages().FirstOrDefault(x => x.Filename.Equals(expectedFileName, StringComparison.InvariantCultureIgnoreCase));
            return materialPackage != null;
        }

        public bool TryUpdateMaterialPackage(AssetMaterialPackage assetMaterialPackage)
        {
            // Only an entry already keyed by this Filename is replaced; an unknown package is not
            // added and nothing is regenerated.
            if (!_assetProject.ModelData.MaterialPackages.ContainsKey(assetMaterialPackage.Filename))
            {
                return false;
            }

            _assetProject.ModelData.MaterialPackages[assetMaterialPackage.Filename] = assetMaterialPackage;
            // No separate material area is raised; listeners see only the Output event from
            // RegenerateOutput, with causedBy null.
            RegenerateOutput();
            return true;
        }


        public float GetScalingFactor()
        {
            return _assetProject.ProjectInfo.ScalingFactor;
        }

        public void SetScalingFactor(float scalingFactor)
        {
            // Uses exact float equality, so re-setting the current value raises no event, while
            // any different value, however close, raises ScalingFactor.
            if (_assetProject.ProjectInfo.ScalingFactor == scalingFactor)
            {
                return;
            }
            
            _assetProject.ProjectInfo.ScalingFactor = scalingFactor;
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.ScalingFactor));
        }


        public Axis GetUpAxis()
        {
            return _assetProject.ProjectInfo.UpAxis;
        }

        public void SetUpAxis(Axis upAxis)
        {
            if (_assetProject.ProjectInfo.UpAxis == upAxis)
            {
                return;
            }

            _assetProject.ProjectInfo.UpAxis = upAxis;
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.UpAxis));
        }

        public bool HasThumbnail => _assetProject?.MetaData.HasThumbnail ?? false;

        public Stream GetThumbnail()
        {
            return _assetProject.MetaData.GetThumbnail();
        }

        public ThumbnailConfiguration GetThumbnailConfiguration()
        {
            return _assetProject.ProjectInfo.ThumbnailConfiguration;
        }

        public void SetThumbnail(ThumbnailConfiguration thumbnailConfiguration, Stream stream)
        {
            // The configuration and the image stream are stored together before a single Thumbnail
            // event.
            _assetProject.ProjectInfo.ThumbnailConfiguration = thumbnailConfiguration;
            _assetProject.MetaData.SetThumbnail(stream);
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.Thumbnail));
        }

        public void AddAttachment(AssetAttachment attachment)
        {
            // Indexer assignment keyed by Filename, so an attachment whose name is already present
            // replaces the old one.
            _assetProject.Attachments[attachment.Filename] = attachment;
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.Attachment));
        }

        public void RemoveAttachment(AssetAttachment attachment)
        {
            // Removal is by Filename only; the result is ignored and the Attachment event is
            // raised either way.
            _assetProject.Attachments.Remove(attachment.Filename);
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.Attachment));
        }


        /// <summary>
        /// causedBy is forwarded in the event args so listeners can tell which edit triggered the
        /// rebuild; it defaults to null.
        /// </summary>
        public void RegenerateOutput(ModificationArea? causedBy = null)
        {
            _assetOutputGenerator.GenerateOutput(_assetProject);
            ActiveProjectModified?.Invoke(this, new AssetProjectModifiedEventArgs(ModificationArea.Output, causedBy));
        }
    }
}
