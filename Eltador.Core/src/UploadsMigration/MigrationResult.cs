/*
 * Reports the outcome of migrating one item: the parameterless constructor means success, and the
 * other two record which panorama or standalone failed.
 */
using Eltador.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
    public class MigrationResult
    {
        public MigrationResult()
        {
        }

        public MigrationResult(PanoramaData failedPanorama)
        {
            FailedPanorama = failedPanorama;
        }

        public MigrationResult(UserIdentifiedPackageDetails failedStandalone)
        {
            FailedStandalone = failedStandalone;
        }

        /// <summary>
        /// True only while neither failed item is set, so passing null to either constructor still
        /// reports success.
        /// </summary>
        public bool Success => FailedPanorama == null && FailedStandalone == null;

        public PanoramaData FailedPanorama { get; private set; }

        public UserIdentifiedPackageDetails FailedStandalone { get; private set; }
    }
}
