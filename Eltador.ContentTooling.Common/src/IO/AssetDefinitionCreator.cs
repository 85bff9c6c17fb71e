using Eltador.Assets;
using Eltador.FileFormats;
using Eltador.Helper;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using AssetOutline = Eltador.Assets.AssetOutline;

namespace Eltador.ContentTooling.Common.IO
{
    public static class AssetDefinitionCreator
    {
        /// <summary>
        /// Validates whether a given project is valid for export.
        /// </summary>
        /// <param name="assetProject">The project to be checked.</param>
        /// <returns>Whether the project passed all required checks.</returns>
        public static bool IsValid(AssetProject assetProject)
        {
            // Checks exactly the conditions that would make CreateFromProject throw, so calling
            // this first avoids those exceptions.
            return !assetProject.ProjectInfo.Id.Equals(Guid.Empty)
                && assetProject.MetaData.HasThumbnail
                && assetProject.MetaData.AssetOutline != null;
        }

        /// <summary>
        /// Creates an asset definition using the given metadata.
        /// </summary>
        /// <param name="assetProject">The project containing the required project information.</param>
        /// <param name="name">Name of the asset to be created.</param>
        /// <param name="description">Description of the asset to be created.</param>
        /// <returns>The generated asset definition.</returns>
        public static AssetDefinition CreateFromProject(AssetProject assetProject,
            string name, string description = null)
        {
            if (assetProject.ProjectInfo.Id.Equals(Guid.Empty))
            {
                throw new ArgumentException("A non-zero id must be provided", nameof(assetProject));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A non-empty name must be provided", nameof(name));
            }

            // Tags start empty and Language is fixed. The preview image and outline builders throw
            // ArgumentException when the thumbnail or outline is missing.
            var assetDefinition = new AssetDefinition
            {
                Id = assetProject.ProjectInfo.Id,
                Name = name,
                Description = description,
                Tags = Array.Empty<string>(),
                Language = "en-US",
                PreviewImage = CreatePreviewImageFromProject(assetProject),
                Outline = CreateObstructionOutlineFromProject(assetProject)
            };

            return assetDefinition;
        }

        private static BitmapImage CreatePreviewImageFromProject(AssetProject assetProject)
        {
            if (!assetProject.MetaData.HasThumbnail)
            {
                throw new ArgumentException("A thumbnail must be provided", nameof(assetProject));
            }

            BitmapImage image = null;

            if (assetProject.MetaData.HasThumbnail)
            {
                // OnLoad reads the whole stream during EndInit, so the image stays usable after
                // the stream is disposed. Freeze lets the image be used from other threads.
                using (var thumbnailStream = assetProject.MetaData.GetThumbnail())
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = thumbnailStream;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze();
                }
            }

            return image;
        }

        /// <summary>
        /// Creates an obstruction outline based on the floor plan outline, considering the
        /// up-axis extracted in the project.
        /// </summary>
        /// <returns>The polygonal obstruction outline.</returns>
        private static AssetOutline CreateObstructionOutlineFromProject(AssetProject assetProject)
        {
            if (assetProject.MetaData.AssetOutline == null)
            {
                throw new ArgumentException("An outline must be provided");
            }

            var outline = assetProject.MetaData.AssetOutline;
            var upAxis = assetProject.ProjectInfo.UpAxis;
            // Points are rotated to the Y-up convention and then scaled. With Y up and a scaling
            // factor of 0.01, (100, 0, 50) becomes (1, 0, 0.5).
            var transformationMatrix = assetProject.ProjectInfo.ScalingFactor * GetUpAxisTransformation(upAxis);

            // The indices are cloned so the definition does not share its array with the project
            // metadata.
            var retVal = new AssetOutline
            {
                Points = outline.Points.Select(p => transformationMatrix * p).ToArray(),
                TriangleIndices = outline.TriangleIndices.Clone() as int[]
            };

            return retVal;
        }

        /// <summary>
        /// Y is treated as up already; unknown axes fall back to identity.
        /// </summary>
        private static mat3 GetUpAxisTransformation(Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return Calculator.GetXAxisToUpAxisRotation();
                case Axis.Y:
                    return mat3.Identity;
                case Axis.Z:
                    return Calculator.GetZAxisToUpAxisRotation();
                default:
                    return mat3.Identity;
            }
        }
    }
}
