using System;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// Result of a lookup in RpcParser; Identifier stays Guid.Empty unless the asset name is found
    /// in the replacement id map.
    /// </summary>
    public class RpcReplacement
    {
        public Guid Identifier { get; set; } = Guid.Empty;// ID of the replacement asset
        public string Name { get; set; } = "";            // file name of the replacement asset (not including extension)
        /// <summary>
        /// FitAabb and RandomRotation come from the category mapping when one exists.
        /// </summary>
        public bool FitAabb { get; set; }
        public bool RandomRotation { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
