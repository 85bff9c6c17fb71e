/*
 * Maps upload data to migration request DTOs and reads the account Guid out of a location URI.
 * Panorama requests take their fields from PanoramaData, with a few derived: the deletion Guid
 * comes from the delete link's query string, the title combines project name and creation time,
 * and camera values are copied field by field. Standalone requests carry only the package id and
 * its owner's user id.
 */
using System;
using System.Linq;
using System.Web;
using Eltador.Panorama;
using Eltador.Panorama.Dto;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
    public static class MigrationRequestBuilder
    {
        public static Panorama.Dto.MigrationRequest BuildPanoramaMigrationRequest(PanoramaData panoramaData)
        {
            // Reads the deletionGuid query parameter of DeleteLink; if the parameter is missing or
            // is not a Guid, the Guid constructor throws and no request is built.
            Guid ParseDeletionGuid() => new (HttpUtility.ParseQueryString(new Uri(panoramaData.DeleteLink).Query).Get("deletionGuid"));
            // The creation time is turned into local time and formatted with the current culture's
            // general pattern, for example "Proj 3/4/2021 2:05:00 PM" in an en-US culture.
            string BuildTitle() => $"{panoramaData.ProjectName} {panoramaData.TimeOfCreation.ToLocalTime():G}";

            PanoramaCamera ConvertCameraParams(PanoramaCameraParams camera) => new ()
            {
                X = camera.x, Y = camera.y, Z = camera.z, Roll = camera.roll, Pitch = camera.pitch, Yaw = camera.yaw
            };

            return new Panorama.Dto.MigrationRequest
            {
                DeletionGuid = ParseDeletionGuid(),
                ProjectName = panoramaData.ProjectName,
                Title = BuildTitle(),
                Width = panoramaData.Width,
                Height = panoramaData.Height,
                Camera = ConvertCameraParams(panoramaData.Camera),
                Thubmnail = panoramaData.ThumbnailContent
            };
        }

        /// <summary>
        /// Takes the last path segment as the Guid, so a location ending in
        /// "/panoramas/&lt;guid&gt;" yields that Guid; a trailing slash leaves "/" in the segment
        /// and the Guid constructor throws.
        /// </summary>
        public static Guid ParseAccountGuid(Uri accountPanoramaLocation)
        {
            var lastSegment = accountPanoramaLocation.Segments.Last();
            return new Guid(lastSegment);
        }

        public static WebStandalone.Dto.MigrationRequest BuildStandaloneMigrationRequest(UserIdentifiedPackageDetails standalonePackage)
        {
            return new WebStandalone.Dto.MigrationRequest
            {
                ProjectGuid = standalonePackage.Id,
                UserId = standalonePackage.Owner.UserId
            };
        }
    }
}
