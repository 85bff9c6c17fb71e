/*
 * Collects the panoramas, conflicting panoramas and standalone packages that are ready to migrate,
 * and derives counts from them.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
    public class MigrationReadyUploadData
    {
        public List<MigrationPanoramaData> Panoramas { get; init; }

        public List<MigrationPanoramaConflictData> ConflictingPanoramas { get; init; }

        public List<UserIdentifiedPackageDetails> Standalones { get; init; }

        /// <summary>
        /// All three lists must be set, because each one is queried here and in both counts.
        /// </summary>
        public bool HasData => Panoramas.Any() || ConflictingPanoramas.Any() || Standalones.Any();

        /// <summary>
        /// Counts plain and conflicting panoramas but not standalones, so 2 panoramas, 1 conflict
        /// and 4 standalones give 3 here and 7 for all items.
        /// </summary>
        public int PanoramaCount => Panoramas.Count + ConflictingPanoramas.Count;

        public int AllMigrationItemsCount => Panoramas.Count + ConflictingPanoramas.Count + Standalones.Count;
    }
}
