/*
 * Builds the asset definition that is written next to an exported asset. CreateFromProject
 * requires a non-empty project id and name, then fills in an empty tag list, language "en", a
 * frozen bitmap decoded from the stored thumbnail and a transformed outline. The outline points
 * are scaled by the project's scaling factor and rotated for its up axis. A missing thumbnail or
 * outline raises an ArgumentException from the helper methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Eltador.AssetEditing.Common;
using Eltador.Assets;
using GlmSharp;
using A;

// ReSharper disable once CheckNamespace
namespace Eltador.AssetEditing.Common.IO
{
    public static class AssetDefinitionCreator
    {
        public static AssetDefinition CreateFromProject(AssetProject assetProject, string name, string description = null)
        {
            if (assetProject.ProjectInfo.Id == Guid.Empty)
            {
                throw new ArgumentException("The asset project has no id.", nameof(assetProject));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The name must not be empty.", nameof(name));
            }

            var definition = new AssetDefinition
            {
                Id = assetProject.ProjectInfo.Id,
                Name = name,
                Description = description,
                Tags = new List<string>(),
                Language = "en",
                PreviewImage = assetProject.GetThumbnailPng(),
                Outline = GetOutline(assetProject)
            };

            return definition;
        }

        private static BitmapSource GetThumbnailPng(this AssetProject assetProject)
        {
            if (!assetProject.MetaData.HasThumbnail)
            {
                throw new ArgumentException("The asset project has no thumbnail.", nameof(assetProject));
            }

            BitmapImage bitmapSource = null;
            if (assetProject.MetaData.HasThumbnail)
            {
                using (var outputStream = assetProject.MetaData.GetThumbnail())
                {
                    bitmapSource = new BitmapImage();
                    bitmapSource.BeginInit();
                    bitmapSource.StreamSource = outputStream;
                    // OnLoad caching decodes the whole image during EndInit, so the using block
                    // can dispose the thumbnail stream afterwards without losing the pixels.
                    bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapSource.EndInit();
                    // Freezing makes the bitmap read-only, so it can be used from threads other
                    // than the one that created it.
                    bitmapSource.Freeze();
                }
            }

            return bitmapSource;
        }

        private static AssetOutline GetOutline(AssetProject assetProject)
        {
            if (assetProject.MetaData.AssetOutline is null)
            {
                throw new ArgumentException($"{nameof(assetProject)} has no asset outline.");
            }

            var outline = assetProject.MetaData.AssetOutline;

            // Scale and up-axis rotation are combined into one mat3 before they are applied to
            // every point. For example, factor 2 with the default axis gives 2 times identity,
            // which doubles each point.
            var transformation = assetProject.ProjectInfo.ScalingFactor * assetProject.ProjectInfo.UpAxis.GetRotation();
            // New point vectors and a cloned index array are built, so the outline stored in the
            // project metadata stays unchanged.
            return new AssetOutline
            {
                Points = outline.Points.Select(p => transformation * p).ToArray(),
                TriangleIndices = (int[]) outline.TriangleIndices.Clone()
            };
        }

        private static mat3 GetRotation(this Axis upAxis)
        {
            switch (upAxis)
            {
                case Axis.X:
                    return TransformationHelper.CreateXUpRotation();
                case Axis.Z:
                    return TransformationHelper.CreateZUpRotation();
                // Every axis other than X and Z, including Y, gets no rotation.
                default:
                    return mat3.Identity;
            }
        }
    }
}
