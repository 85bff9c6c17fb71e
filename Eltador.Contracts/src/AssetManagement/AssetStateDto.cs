/*
 * Pairs an asset Guid with its state. State defaults to Draft, the enum's zero value.
 */
namespace Eltador.AssetManagement
{
    using System;

    public class AssetStateDto
    {
        public Guid AssetId { get; set; }

        public AssetState State { get; set; }
    }
}
