/*
 * Declares resolving one name to a Guid, or many names to Guid-and-name pairs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseClient
{
    public interface IIdentityResolver
    {
        Task<Guid> ResolveId(string        name);

        Task<List<Tuple<Guid, String>>> ResolveIds(IEnumerable<string> names);
    }
}
