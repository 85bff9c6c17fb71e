/*
 * Serializable info for a parametric project, fixed at format version 2; the JSON constructor
 * rejects data carrying any other version number.
 */
using System;
using Newtonsoft.Json;

namespace Eltador.FileFormats
{
    [Serializable]
    public class ParametricAssetProjectInfo
    {
        /// <summary>
        /// If this value changes, the whole project structure schould be revisited for potential changes and this value increased accordingly.
        /// </summary>
        public int ProjectFormatVersion { get; } = 2;

        public Guid Id { get; set; }

        public required string WorkingTitle { get; set; }

        public string? Comment { get; set; }

        public bool IsMaterialEncryptionActive { get; set; }

        public ParametricAssetProjectInfo() { }

        [JsonConstructor]
        public ParametricAssetProjectInfo(Guid id, int projectFormatVersion, string workingTitle, string? comment, bool isMaterialEncryptionActive)
        {
            // For example, JSON with projectFormatVersion 1 throws an ArgumentException naming
            // that parameter, so version 1 data never loads into this type.
            if (projectFormatVersion != ProjectFormatVersion)
            {
                throw new ArgumentException($"Invalid format version. Expected {ProjectFormatVersion}, got {projectFormatVersion}.", nameof(projectFormatVersion));
            }
            Id = id;
            // A get-only auto-property may be assigned in a constructor; after the check above,
            // this stores the same value, 2.
            ProjectFormatVersion = projectFormatVersion;
            WorkingTitle = workingTitle;
            Comment = comment;
            IsMaterialEncryptionActive = isMaterialEncryptionActive;
        }
    }
}
