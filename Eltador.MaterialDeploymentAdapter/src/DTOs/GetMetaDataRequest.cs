/*
 * Bulk metadata request body: material ids plus one language applied to all of them.
 */
using System.Globalization;

namespace Eltador.MaterialDeployment.Adapter.DTOs;

public class GetMetaDataRequest
{
    public ICollection<Guid> MaterialGuids { get; set; }

    /// <summary>
    /// Requested languge
    /// </summary>
    public CultureInfo Language { get; set; }
}
