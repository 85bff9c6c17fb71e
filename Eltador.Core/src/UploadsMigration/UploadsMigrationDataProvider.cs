using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Panorama;
using Eltador.WebStandalone;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
    /// <summary>
    /// Finds the uploads made without an account that can be moved into it: local panoramas that were uploaded
    /// anonymously and packages uploaded under a license. The result is kept until <see cref="Reset"/>.
    /// </summary>
    public class UploadsMigrationDataProvider : IUploadsMigrationDataProvider
    {
        private readonly ILocalPanoramaProvider _localPanoramaProvider;
        private readonly OnlineWebStandaloneProvider _onlineWebStandaloneProvider;
        private MigrationReadyUploadData _current;

        public UploadsMigrationDataProvider(ILocalPanoramaProvider localPanoramaProvider, OnlineWebStandaloneProvider onlineWebStandaloneProvider)
        {
            _localPanoramaProvider = localPanoramaProvider;
            _onlineWebStandaloneProvider = onlineWebStandaloneProvider;
        }

        public event EventHandler MigrationDataChanged;

        public async Task<MigrationReadyUploadData> GetAllMigrationDataAsync()
        {
            if (_current != null)
            {
                return _current;
            }

            var panoramas = new List<MigrationPanoramaData>();
            var conflictingPanoramas = new List<MigrationPanoramaConflictData>();
            foreach (var file in _localPanoramaProvider.GetPanoramaFiles())
            {
                var panorama = await _localPanoramaProvider.ReadPanoramaMetaDataAsync(file);
                if (!CheckMigrationRequired(panorama).PanoramaRequiredMigration)
                {
                    continue;
                }

                // A panorama with a copy in the account already conflicts with that copy.
                if (panorama.AccountPanoramaGuid != Guid.Empty)
                {
                    conflictingPanoramas.Add(new MigrationPanoramaConflictData { OldOnlinePanoramaData = panorama, AccountPanoramaId = panorama.AccountPanoramaGuid });
                }
                else
                {
                    panoramas.Add(new MigrationPanoramaData { Filename = file, Data = panorama });
                }
            }

            var standalones = (await _onlineWebStandaloneProvider.GetAllAsync()).Where(CheckMigrationRequired).ToList();

            _current = new MigrationReadyUploadData { Panoramas = panoramas, ConflictingPanoramas = conflictingPanoramas, Standalones = standalones };
            MigrationDataChanged?.Invoke(this, EventArgs.Empty);
            return _current;
        }

        public void Reset()
        {
            _current = null;
            MigrationDataChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetCurrentMigrationReadyItemsCount()
        {
            return _current?.AllMigrationItemsCount ?? 0;
        }

        public bool GetProjectContainsMigrationReadyContent(string projectName)
        {
            return _current != null &&
                   (_current.Panoramas.Any(p => p.Data.ProjectName == projectName) ||
                    _current.ConflictingPanoramas.Any(p => p.OldOnlinePanoramaData.ProjectName == projectName) ||
                    _current.Standalones.Any(s => s.ProjectName == projectName));
        }

        /// <summary>
        /// An anonymous upload is known by its view and delete links (the migration names it by the delete link's
        /// deletion guid). Its preview goes with it unless the account already holds a copy.
        /// </summary>
        public (bool PanoramaRequiredMigration, bool PreviewRequiredMigration) CheckMigrationRequired(PanoramaData panorama)
        {
            var panoramaRequired = panorama.ViewLink != null && panorama.DeleteLink != null;
            return (panoramaRequired, panoramaRequired && panorama.AccountPanoramaGuid == Guid.Empty);
        }

        /// <summary>
        /// Packages with an owner were uploaded under a license, not to an account.
        /// </summary>
        public bool CheckMigrationRequired(UserIdentifiedPackageDetails standalonePackage)
        {
            return standalonePackage.Owner != null;
        }
    }
}
