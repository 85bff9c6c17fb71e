using System;

namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// Puts the content of the account package <see cref="SourceGuid"/> under <see cref="TargetGuid"/>, whose address
    /// stays.
    /// </summary>
    public class ReplaceAccountPackageRequest
    {
        public Guid SourceGuid { get; set; }

        public Guid TargetGuid { get; set; }
    }
}
