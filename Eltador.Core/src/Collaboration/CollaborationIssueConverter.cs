/*
 * Converts collaboration issues to BCF topic data and back. Export starts in
 * ConvertToBcfProjectDataAsync, which stores the provider in a field and then builds, for each
 * issue in order, markup with one viewpoint and its comments, a perspective-camera visualization,
 * and a PNG snapshot loaded through that provider. Import runs through ConvertBcfTopicsToIssues,
 * which numbers new issues from 1 and restores state, title, description, camera, position and
 * comments. It then pairs each issue with its raw snapshot bytes. The two directions share the
 * marker reference "issuePositionIcon.jpg": export writes it for the issue position, and import
 * searches for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Collaboration.Bcf;
using Eltador.Collaboration.Bcf.Dto;
using GlmSharp;
using Point = Eltador.Collaboration.Bcf.Dto.Point;

namespace Eltador.Collaboration {
    public class CollaborationIssueConverter
    {
        /// <summary>
        /// Field of view written into every exported perspective camera; export reads none from the
        /// issue.
        /// </summary>
        private const double BcfFieldOfViewDefault = 45d;
        /// <summary>
        /// Set by ConvertToBcfProjectDataAsync and read by ConstructBcfTopicsAsync, so topic
        /// building depends on that entry point having run first.
        /// </summary>
        private ICollaborationIssuesProvider _issuesProvider;

        public async Task<BcfProjectData> ConvertToBcfProjectDataAsync(ICollection<IEmbeddedCollaborationIssue> issues, ICollaborationIssuesProvider issuesProvider, string projectName)
        {
            _issuesProvider = issuesProvider;
            var projectExtension = new ProjectExtension {
                Project = new Project {Name = projectName},
            };
            var bcfTopicDatas = await ConstructBcfTopicsAsync(issues);
            return new BcfProjectData(projectExtension, bcfTopicDatas);
        }

        /// <summary>
        /// Issues are processed one at a time, awaiting each image load in turn. The outer catch
        /// wraps any failure, including a failed PNG conversion, with the issue id and title, so
        /// one bad issue aborts the whole export.
        /// </summary>
        private async Task<List<BcfTopicData>> ConstructBcfTopicsAsync(ICollection<IEmbeddedCollaborationIssue> issues)
        {
            var topics = new List<BcfTopicData>();

            foreach (var issue in issues) {
                try {
                    var markup = ConstructMarkup(issue);
                    // The visualization reuses the only viewpoint's guid, which is the issue's
                    // image guid, tying the camera to the snapshot.
                    var visualizationInfo = ConstructVisualizationInfo(issue, markup.Viewpoints[0].Guid);

                    var resourceData = await _issuesProvider.LoadResourceAsync(issue.Image);
                    byte[] imageBytes = null;
                    // An issue whose resource has no data gets a null snapshot instead of failing.
                    if (resourceData.Data != null) {
                        try {
                            imageBytes = ConvertImageToPngFormat(resourceData.Data);
                        } catch (System.Exception e) {
                            throw new System.ApplicationException("Could not convert issue image to PNG.", e);
                        }
                    }

                    var topicData = new BcfTopicData(markup, visualizationInfo, imageBytes);
                    topics.Add(topicData);
                } catch (System.Exception e) {
                    throw new System.ApplicationException($"Could not convert issue {issue.Id} (\"{issue.Title}\") to BCF.", e);
                }
            }

            return topics;
        }

        /// <summary>
        /// Decodes any format System.Drawing can read and re-encodes it as PNG. The source stream
        /// stays open while the image is in use, and the bytes are copied out before the streams
        /// are disposed. Undecodable bytes throw, and the caller wraps that exception.
        /// </summary>
        private byte[] ConvertImageToPngFormat(byte[] imageData) {
            using (MemoryStream imageStream = new MemoryStream()) {
                using (var memoryStream = new MemoryStream(imageData)) {
                    using (var image = Image.FromStream(memoryStream)) {
                        image.Save(imageStream, ImageFormat.Png);
                        return imageStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// The topic guid comes from the external guid, which import parses back. The local id goes
        /// into Index, which import ignores in favour of renumbering. DateTimeOffset.DateTime keeps
        /// the clock time and drops the offset.
        /// </summary>
        private Markup ConstructMarkup(IEmbeddedCollaborationIssue issue) {
            var bcfTopic = new Topic {
                Guid = issue.ExternalGuid.ToString(),
                Title = issue.Title,
                Index = issue.Id,
                TopicStatus = BcfStatusToCollaborationStateConverter.ConvertCollaborationIssueStateToBcf(issue.State),
                Description = issue.Description,
                CreationAuthor = issue.Author,
                CreationDate = issue.CreationDate.DateTime,
                ModifiedDate = issue.LastModified.DateTime,
                ModifiedDateSpecified = true
            };

            // One viewpoint, keyed by the image guid, pointing at fixed viewpoint and snapshot
            // file names.
            var bcfViewPoint = new ViewPoint {
                Guid = issue.Image.ToString(),
                Viewpoint = "viewpoint.bcfv",
                Snapshot = "snapshot.png"
            };

            // Comments keep the issue's order.
            var bcfComments = issue.Comments.Select(ToBcfComment).ToArray();

            var bcfmarkup = new Markup {
                Topic = bcfTopic,
                Viewpoints = new[] { bcfViewPoint },
                Comment = bcfComments
            };
            return bcfmarkup;
        }

        private Comment ToBcfComment(
            CollaborationIssueComment collaborationIssueComment)
        {
            // Only the creation date is exported; the modified date is marked as absent.
            var comment = new Comment {
                Author = collaborationIssueComment.Author,
                Comment1 = collaborationIssueComment.Text,
                Date = collaborationIssueComment.CreationDate.DateTime,
                Guid = collaborationIssueComment.Guid.ToString(),
                ModifiedDateSpecified = false
            };
            return comment;
        }

        /// <summary>
        /// A missing camera position defaults to the origin and a missing orientation to identity,
        /// so every exported topic carries a perspective camera. Forward and up are both derived
        /// from the same quaternion.
        /// </summary>
        private VisualizationInfo ConstructVisualizationInfo(IEmbeddedCollaborationIssue issue, string viewPointGuid) {
            vec3 cameraPosition = issue.CameraPosition ?? vec3.Zero;
            var cameraForward = Calculator.ForwardFromQuat(issue.CameraOrientation ?? quat.Identity);
            var cameraUp = Calculator.UpFromQuat(issue.CameraOrientation ?? quat.Identity);

            var visualizationInfo = new VisualizationInfo {
                Guid = viewPointGuid,
                PerspectiveCamera = new PerspectiveCamera {
                    CameraViewPoint = new Point {
                        X = cameraPosition.x, Y = cameraPosition.y, Z = cameraPosition.z
                    },
                    CameraDirection = new Direction {
                        X = cameraForward.x, Y = cameraForward.y, Z = cameraForward.z
                    },
                    CameraUpVector = new Direction {X = cameraUp.x, Y = cameraUp.y, Z = cameraUp.z},
                    FieldOfView = BcfFieldOfViewDefault
                }
            };

            // The marker bitmap is written only when the position differs from the camera
            // position. Import falls back to the camera position when no marker is found, so a
            // position of (1,2,3) with a camera at (1,2,3) writes no bitmap and still comes back
            // as (1,2,3).
            if (issue.Position != null && issue.Position != issue.CameraPosition) {
                var wallClockBitmap = ConstructVisualizationInfoBitmap(issue.Position.Value);
                visualizationInfo.Bitmap = new[] { wallClockBitmap };
            }

            return visualizationInfo;
        }

        private VisualizationInfoBitmap ConstructVisualizationInfoBitmap(vec3 issuePosition)
        {
            // The location carries the issue position; the reference string is what import matches
            // on.
            var visualizationInfoBitmap = new VisualizationInfoBitmap {
                Reference = "issuePositionIcon.jpg",
                Location = new Point {
                    X = issuePosition.x,
                    Y = issuePosition.y,
                    Z = issuePosition.z
                }
            };
            return visualizationInfoBitmap;
        }

        /// <summary>
        /// Ids are assigned 1, 2, 3 in input order rather than taken from the topic index. A
        /// malformed topic guid makes new Guid throw, and nothing here catches it per topic.
        /// </summary>
        public ICollection<(IEmbeddedCollaborationIssue issue, byte[] imageBytes)> ConvertBcfTopicsToIssues(ICollection<BcfTopicData> bcfTopics) {
            var issues = new List<(IEmbeddedCollaborationIssue, byte[])>();
            var issueId = 1;
            foreach (var bcfTopic in bcfTopics) {
                var topic = bcfTopic.Markup.Topic;

                // When ModifiedDateSpecified is false the ModifiedDate field holds no real value,
                // so the current local time stands in.
                DateTime modificationDate = DateTime.Now;
                if (topic.ModifiedDateSpecified) {
                    modificationDate = topic.ModifiedDate;
                }

                var issue = new DeserializedIssue(issueId, new System.Guid(topic.Guid), topic.CreationAuthor, topic.CreationDate, modificationDate)
                {
                    State = BcfStatusToCollaborationStateConverter.ConvertBcfToCollaborationIssueState(topic.TopicStatus),
                    Title = topic.Title,
                    Description = topic.Description
                };

                SetIssuesCameraAndPositionIfAvailable(issue, bcfTopic.VisualizationInfo);
                SetIssueCommentsIfAvailable(issue, bcfTopic.Markup.Comment);

                issues.Add((issue, bcfTopic.Snapshot));
                issueId++;
            }

            return issues;
        }

        /// <summary>
        /// A perspective camera takes precedence over an orthogonal one; with neither, the camera
        /// fields stay as the new issue had them. Orientation is rebuilt from the direction and up
        /// vectors.
        /// </summary>
        private void SetIssuesCameraAndPositionIfAvailable(IEmbeddedCollaborationIssue issue,
            VisualizationInfo visualizationInfo) {
            if (visualizationInfo.PerspectiveCamera != null) {
                var perspectiveCamera = visualizationInfo.PerspectiveCamera;

                issue.CameraPosition = PointToVec3(perspectiveCamera.CameraViewPoint);
                issue.CameraOrientation = (quat)Calculator.ForwardUpRotation(DirectionToVec3(perspectiveCamera.CameraDirection), DirectionToVec3(perspectiveCamera.CameraUpVector));
            } else if (visualizationInfo.OrthogonalCamera != null) {
                var orthogonalCamera = visualizationInfo.OrthogonalCamera;

                issue.CameraPosition = PointToVec3(orthogonalCamera.CameraViewPoint);
                issue.CameraOrientation = (quat)Calculator.ForwardUpRotation(DirectionToVec3(orthogonalCamera.CameraDirection), DirectionToVec3(orthogonalCamera.CameraUpVector));
            }


            // The camera position is the default, and it stays unless exactly one bitmap carries
            // the marker; zero or several matches keep it.
            issue.Position = issue.CameraPosition;

            if (visualizationInfo.Bitmap != null) {
                var wallClockBitmaps = visualizationInfo.Bitmap.Where(x => x.Reference == "issuePositionIcon.jpg").ToList();
                if (wallClockBitmaps.Count == 1) {
                    issue.Position = PointToVec3(wallClockBitmaps[0].Location);
                }
            }
        }

        /// <summary>
        /// A null list leaves the issue's comments untouched. Each comment keeps its guid, author
        /// and text, and its DateTime is converted implicitly to DateTimeOffset.
        /// </summary>
        private void SetIssueCommentsIfAvailable(IEmbeddedCollaborationIssue issue, IEnumerable<Comment> bcfComments)
        {
            if (bcfComments == null) {
                return;
            }

            foreach (var bcfComment in bcfComments) {
                issue.Comments.AppendAsync(new CollaborationIssueComment(new System.Guid(bcfComment.Guid), bcfComment.Author, bcfComment.Date, bcfComment.Comment1));
            }
        }


        /// <summary>
        /// BCF coordinates are doubles; the cast from dvec3 narrows them to float vec3.
        /// </summary>
        private vec3 PointToVec3(Point point) {
            return (vec3)new dvec3(point.X, point.Y, point.Z);
        }

        private vec3 DirectionToVec3(Direction direction) {
            return (vec3)new dvec3(direction.X, direction.Y, direction.Z);
        }
    }
}
