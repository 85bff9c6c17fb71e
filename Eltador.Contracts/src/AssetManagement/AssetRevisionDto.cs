namespace Eltador.AssetManagement
{
    using System;

    /// <summary>
    /// Ids and version of a single asset.
    /// </summary>
    [Serializable]
    public class AssetRevisionDto
    {
        public Guid Identifier { get; set; }

        public int Revision { get; set; }
    }
}
