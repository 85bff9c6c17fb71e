using System.Collections.Generic;

namespace Eltador.BimTrack.Integration
{
    /// <summary>
    /// A licence status text made of pieces shown one after another, each styled by its type.
    /// </summary>
    public class LicenseStatusDocument : List<LicenseStatusBlock>
    {
    }
}
