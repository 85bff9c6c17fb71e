/*
 * Contract that gathers upload data ready for migration and counts it, including per project. It
 * checks whether panoramas, previews or standalone packages need migrating, and signals changes
 * through MigrationDataChanged.
 */
using System;
using System.Threading.Tasks;
using Eltador.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
    public interface IUploadsMigrationDataProvider
    {
        Task<MigrationReadyUploadData> GetAllMigrationDataAsync();

        /// <summary>
        /// This should be called when this tool is used next time.
        /// </summary>
        void Reset();

        int GetCurrentMigrationReadyItemsCount();

        bool GetProjectContainsMigrationReadyContent(string projectName);

        (bool PanoramaRequiredMigration, bool PreviewRequiredMigration) CheckMigrationRequired(PanoramaData panorama);

        /// <summary>
        /// The standalone package overload returns one flag, unlike the two-flag tuple for
        /// panoramas.
        /// </summary>
        bool CheckMigrationRequired(UserIdentifiedPackageDetails standalonePackage);

        event EventHandler MigrationDataChanged;
    }
}
