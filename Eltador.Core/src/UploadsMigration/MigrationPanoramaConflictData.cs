/*
 * Pairs an earlier online panorama's data with the Guid of the account panorama it conflicts with.
 */
using System;
using Eltador.Panorama;

namespace Eltador.UploadsMigration
{
    public class MigrationPanoramaConflictData
    {
        public PanoramaData OldOnlinePanoramaData { get; init; }

        public Guid AccountPanoramaId { get; init; }
    }
}
