/*
 * Writes collaboration issues to a BCF archive and reads them back. Export converts the issues
 * into BcfProjectData through the converter, then replaces the target file with the serializer's
 * output. Import first opens the archive to check that its project name matches the document. It
 * then reopens the archive for full deserialization and converts the topics into issues with
 * optional screenshot bytes. Each screenshot is stored as a resource before all issues are saved
 * through the provider.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Collaboration.Bcf;
using Eltador.Collaboration.Bcf.Dto;
using Eltador.FileSystem;

namespace Eltador.Collaboration.Bcf
{
    public class BcfImporterExporter
    {
        private readonly CollaborationIssueConverter _collaborationIssueConverter;
        private readonly BcfSerializer _bcfSerializer;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        public BcfImporterExporter(CollaborationIssueConverter collaborationIssueConverter, BcfSerializer bcfSerializer, IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _collaborationIssueConverter = collaborationIssueConverter;
            _bcfSerializer = bcfSerializer;
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public async Task ExportAsync(ICollection<IEmbeddedCollaborationIssue> issues, IEmbeddedCollaborationIssuesProvider issuesProvider, string projectName, string filename)
        {
            BcfProjectData bcfProjectData;
            try
            {
                // Conversion runs before the file is touched, so a failure here leaves any
                // existing file in place.
                bcfProjectData = await _collaborationIssueConverter.ConvertToBcfProjectDataAsync(issues, issuesProvider, projectName).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                throw;
            }

            try
            {
                // From here on, a later failure leaves no file at the path rather than the
                // previous export.
                if (_fileSystemProvider.Exists(filename))
                {
                    _fileSystemProvider.Delete(filename);
                }

                // The using declaration closes the stream at the end of the try block, before the
                // catch deletes the partly written file.
                using var stream = _fileSystemProvider.OpenWrite(filename);
                _bcfSerializer.Serialize(bcfProjectData, stream);
            }
            catch
            {
                _fileSystemProvider.Delete(filename);
                throw;
            }
        }

        /// <summary>
        /// Returns InvalidProjectname when the archive belongs to another project, Success when all
        /// steps pass, and GenericError for failures after validation. A missing or duplicated
        /// project entry throws BcfContentElementNotFoundException out of this method, because
        /// validation runs outside the try block.
        /// </summary>
        public async Task<BcfImportResult> ImportAsync(IEmbeddedCollaborationIssuesProvider issuesProvider, string documentName, string filename)
        {
            var validationResult = ValidateProject(documentName, filename);

            if (!validationResult.Valid)
            {
                return new BcfImportResult
                {
                    State = BcfImportStates.InvalidProjectname,
                    BcfProjectName = validationResult.ProjectName
                };
            }

            try
            {
                BcfProjectData projectData;
                IEnumerable<(Guid Guid, string Name)> invalidTopics;

                // The archive is opened a second time, since ZipArchive in validation disposed its
                // own stream.
                using (var stream = _fileSystemProvider.OpenRead(filename))
                {
                    projectData = _bcfSerializer.Deserialize(stream, out invalidTopics);
                }

                var issuesAndScreenshotData = _collaborationIssueConverter.ConvertBcfTopicsToIssues(projectData.Topics);
                await SaveIssuesAndResourcesAsync(issuesProvider, issuesAndScreenshotData);

                return new BcfImportResult
                {
                    State = BcfImportStates.Success,
                    BcfProjectName = validationResult.ProjectName,
                    InvalidIssues = invalidTopics
                };
            }
            catch (Exception)
            {
                return new BcfImportResult
                {
                    State = BcfImportStates.GenericError,
                    BcfProjectName = validationResult.ProjectName,
                };
            }
        }

        /// <summary>
        /// Reads only the project entry and compares its name with documentName using
        /// case-sensitive ordinal equality, so Tower against tower is invalid.
        /// </summary>
        private BcfProjectValidationResult ValidateProject(string documentName, string filename)
        {
            using (var archive = new ZipArchive(_fileSystemProvider.OpenRead(filename), ZipArchiveMode.Read))
            {
                try
                {
                    // Single requires exactly one entry whose name contains project.bcfp; none or
                    // several throw and end up as the exception below.
                    var projectExtension = archive.Entries
                        .Single(x => x.Name.Contains("project.bcfp"));

                    ProjectExtension bcfProject = _bcfSerializer.DeserializeProject(projectExtension);

                    if (bcfProject.Project.Name != documentName)
                    {
                        return new BcfProjectValidationResult()
                        {
                            Valid = false,
                            ProjectName = bcfProject.Project.Name
                        };
                    }

                    return new BcfProjectValidationResult()
                    {
                        Valid = true,
                        ProjectName = bcfProject.Project.Name
                    };
                }
                catch (Exception)
                {
                    // Every failure in the try, including a null Project, surfaces as this one
                    // type and the original exception is dropped.
                    throw new BcfContentElementNotFoundException("Project File");
                }
            }
        }

        /// <summary>
        /// Stores each non-null screenshot as a resource with a generated thumbnail and writes the
        /// returned id into the issue's Image, then saves all issues in one call.
        /// </summary>
        private async Task SaveIssuesAndResourcesAsync(IEmbeddedCollaborationIssuesProvider issuesProvider, ICollection<(IEmbeddedCollaborationIssue, byte[])> issuesAndScreenshotData)
        {
            foreach (var issueAndScreenshot in issuesAndScreenshotData.Where(t => t.Item2 != null))
            {
                byte[] thumbnailData = CollaborationImageGenerator.CreateThumbnailData(issueAndScreenshot.Item2);
                var resourceData = new CollaborationResourceData(
                    "Screenshot",
                    issueAndScreenshot.Item2,
                    thumbnailData);

                issuesProvider.CreateResource(resourceData);
                // The id produced by this save is written back to the issue, so resources must be
                // saved before SaveAllIssuesAsync below.
                await issuesProvider.SaveResourceAsync(resourceData, out Guid imageIdGuid);
                
                issueAndScreenshot.Item1.Image = imageIdGuid;
            }
            
            // Equals the total number of pairs, including those without a screenshot: three pairs
            // with one screenshot give 3, an empty collection gives 0.
            int issuesWithScreenshots = issuesAndScreenshotData.Any() ? issuesAndScreenshotData.Count : 0;

            var embeddedIssuesData = new EmbeddedIssuesData(
                issuesAndScreenshotData.Select(x => x.Item1), 
                issuesWithScreenshots,
                null);

            try
            {
                await issuesProvider.SaveAllIssuesAsync(embeddedIssuesData);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                throw;
            }
        }
    }
}
