/*
 * Writes and reads BCF zip archives. Each archive holds a project file, an extension schema and a
 * version file copied from embedded resources, and one folder per topic with markup, a viewpoint
 * and an optional snapshot. Serialize drives SerializeEntry and SerializeTopic over one archive in
 * Create mode. Deserialize reads the project entry first, then every markup entry, then builds
 * each topic by finding its matching viewpoint and snapshot entries. Topics that cannot be built,
 * or that repeat a Guid, are returned through an out list instead of failing the whole read.
 */
using Eltador.Collaboration.Bcf.Dto;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Reflection;

namespace Eltador.Collaboration.Bcf
{
    public class BcfSerializer
    {
        private readonly XmlSerializer _projectSerializer = new XmlSerializer(typeof(ProjectExtension));
        private readonly XmlSerializer _markupSerializer = new XmlSerializer(typeof(Markup));
        private readonly XmlSerializer _visualizationInfoSerializer = new XmlSerializer(typeof(VisualizationInfo));
        const string VersionFileName = "bcf.version";
        const string EltadorVersionResourceName = "Eltador.Collaboration.Bcf.Dto.eltador_bcf.version";
        const string ExtensionFileName = "extension.xsd";
        const string EltadorExtensionResourceName = "Eltador.Collaboration.Bcf.Dto.eltador_extensions.xsd";
        const string MarkupFileName = "markup.bcf";
        public const string ProjectFileName = "project.bcfp";
        public const string ViewpointFileName = "viewpoint.bcfv";
        public const string SnapshotFileName = "snapshot.png";
        public const string IssuePositionFileName = "issuePositionIcon.jpg";

        /// <summary>
        /// The archive is opened with leaveOpen set to true, so the caller's stream stays open.
        /// Disposing the archive at the end of the using writes the zip directory, so the stream is
        /// only complete after this method returns. ExtensionSchema on the passed ProjectExtension
        /// is overwritten.
        /// </summary>
        public void Serialize(BcfProjectData bcfProjectData, Stream serializationStream)
        {
            using (var zipArchive = new ZipArchive(serializationStream, ZipArchiveMode.Create, true))
            {
                bcfProjectData.ProjectExtension.ExtensionSchema = ExtensionFileName;
                var projectEntry = zipArchive.CreateEntry(ProjectFileName);
                SerializeEntry(projectEntry, bcfProjectData.ProjectExtension, _projectSerializer);
                CreateEntryFromResource(zipArchive, ExtensionFileName, EltadorExtensionResourceName);
                CreateEntryFromResource(zipArchive, VersionFileName, EltadorVersionResourceName);
                foreach (var topicData in bcfProjectData.Topics)
                {
                    SerializeTopic(zipArchive, topicData);
                }
            }
        }

        /// <summary>
        /// Copies the embedded resource named resourceName into a new entry. The name must match a
        /// manifest resource in the assembly that contains this class.
        /// </summary>
        private void CreateEntryFromResource(ZipArchive archive, string entryName, string resourceName)
        {
            var entry = archive.CreateEntry(entryName);
            using (System.IO.Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (System.IO.Stream fileStream = entry.Open())
            {
                resourceStream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// The entry stream is disposed before the caller creates the next entry. This is required
        /// because a ZipArchive in Create mode allows only one entry to be open for writing at a
        /// time.
        /// </summary>
        void SerializeEntry(ZipArchiveEntry entry, object data, XmlSerializer serializer)
        {
            using (var entryStream = entry.Open())
            {
                serializer.Serialize(entryStream, data);
            }
        }

        private void SerializeTopic(ZipArchive archive, BcfTopicData topicData)
        {
            // Topic entries go under a folder named by the topic Guid string, so a Guid string
            // "abc" yields "abc/markup.bcf" and "abc/viewpoint.bcfv". The next line adds the bare
            // folder entry itself.
            var prefix = topicData.Markup.Topic.Guid + "/";
            archive.CreateEntry(prefix);
            var markupEntry = archive.CreateEntry(prefix + MarkupFileName);
            SerializeEntry(markupEntry, topicData.Markup, _markupSerializer);
            var visualizationInfoEntry = archive.CreateEntry(prefix + ViewpointFileName);
            SerializeEntry(visualizationInfoEntry, topicData.VisualizationInfo, _visualizationInfoSerializer);

            // A null Snapshot writes no snapshot.png, and reading such an archive back gives a
            // topic whose snapshot is null.
            if (topicData.Snapshot != null)
            {
                var snapshotEntry = archive.CreateEntry(prefix + SnapshotFileName);
                using (var snapshotStream = snapshotEntry.Open())
                {
                    snapshotStream.Write(topicData.Snapshot, 0, topicData.Snapshot.Length);
                }
            }
        }

        public BcfProjectData Deserialize(Stream deserializationStream, out IEnumerable<(Guid topicGuid, string topicTitle)> invalidTopics)
        {
            var invalidTopicList = new List<(Guid topicGuid, string topicTitle)>();
            ProjectExtension project;
            var topics = new List<BcfTopicData>();
            using (var zipArchive = new ZipArchive(deserializationStream, ZipArchiveMode.Read))
            {
                try
                {
                    // Entry names are matched by substring, and Single throws when zero or several
                    // entries match. Any failure here, including unreadable project XML, surfaces
                    // as BcfContentElementNotFoundException.
                    var projectEntry = zipArchive.Entries.Single(x => x.Name.Contains(ProjectFileName));
                    project = DeserializeProject(projectEntry);
                }
                catch (Exception)
                {
                    throw new BcfContentElementNotFoundException("Project File");
                }

                // All markups are parsed before any topic is built. A markup that fails to
                // deserialize is not caught and aborts the whole read.
                var markups = new List<Markup>();
                foreach (var entry in zipArchive.Entries.Where(x => x.Name.Contains(MarkupFileName)))
                {
                    markups.Add(DeserializeMarkup(entry));
                }
                foreach (var markup in markups)
                {
                    try
                    {
                        // Duplicates are checked only against topics already built, so the first
                        // successfully built copy of a Guid wins and later copies are reported as
                        // invalid.
                        if (topics.Any(x => x.Markup.Topic.Guid == markup.Topic.Guid))
                        {
                            invalidTopicList.Add((new Guid(markup.Topic.Guid), markup.Topic.Title));
                            continue;
                        }
                        // ArgumentNullException and InvalidOperationException from
                        // DeserializeTopic record the markup as an invalid topic. Other exceptions
                        // propagate.
                        var topic = DeserializeTopic(markup, zipArchive.Entries);
                        topics.Add(topic);
                    }
                    catch (ArgumentNullException)
                    {
                        invalidTopicList.Add((new Guid(markup.Topic.Guid), markup.Topic.Title));
                    }
                    catch (InvalidOperationException)
                    {
                        invalidTopicList.Add((new Guid(markup.Topic.Guid), markup.Topic.Title));
                    }
                }
            }

            invalidTopics = invalidTopicList;

            return new BcfProjectData(project, topics);
        }

        public ProjectExtension DeserializeProject(ZipArchiveEntry projectEntry)
        {
            var stream = projectEntry.Open();
            return (ProjectExtension)_projectSerializer.Deserialize(CreateSafeReader(stream));
        }

        private Markup DeserializeMarkup(ZipArchiveEntry markupEntry)
        {
            var stream = markupEntry.Open();
            return (Markup)_markupSerializer.Deserialize(CreateSafeReader(stream));
        }

        private BcfTopicData DeserializeTopic(Markup markup, IReadOnlyCollection<ZipArchiveEntry> entries)
        {
            var topicGuid = markup.Topic.Guid;
            // Exactly one viewpoint reference must name both viewpoint.bcfv and snapshot.png.
            // Single throws InvalidOperationException when there are none or several, and a null
            // Viewpoints list throws ArgumentNullException.
            var viewpoint = markup.Viewpoints.Single(x => x.Viewpoint == ViewpointFileName && x.Snapshot == SnapshotFileName);
            var viewpointEntry = entries.Single(x => x.FullName.Contains(topicGuid) && x.FullName.Contains(viewpoint.Viewpoint));
            var bcfViewpoint = DeserializeViewpoint(viewpointEntry);
            // The Guid from the markup's viewpoint reference is copied onto the deserialized
            // viewpoint so both carry the same identifier.
            bcfViewpoint.Guid = viewpoint.Guid;

            // A missing snapshot gives null, but two matching entries still make SingleOrDefault
            // throw.
            var snapshotEntry = entries.SingleOrDefault(x => x.FullName.Contains(topicGuid) && x.FullName.Contains(viewpoint.Snapshot));
            var snapshot = snapshotEntry == null ? null : ReadSnapshotData(snapshotEntry);
            return new BcfTopicData(markup, bcfViewpoint, snapshot);
        }

        private VisualizationInfo DeserializeViewpoint(ZipArchiveEntry viewpointEntry)
        {
            var stream = viewpointEntry.Open();
            return (VisualizationInfo)_visualizationInfoSerializer.Deserialize(CreateSafeReader(stream));
        }

        private static XmlReader CreateSafeReader(Stream stream)
        {
            // With DtdProcessing.Prohibit, any document containing a DOCTYPE throws XmlException.
            // A null XmlResolver means no external resources are fetched.
            return XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
        }

        private byte[] ReadSnapshotData(ZipArchiveEntry snapshotEntry)
        {
            using (var snapshotStream = snapshotEntry.Open())
            using (var memStream = new MemoryStream())
            {
                snapshotStream.CopyTo(memStream);
                return memStream.ToArray();
            }
        }
    }
}
