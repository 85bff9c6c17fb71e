/*
 * Declares finding one Guid by name, or Guid-and-name pairs for many names.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseClient
{
    public interface ILookupService
    {
        Task<Guid> FindId(string        name);

        Task<List<Tuple<Guid, String>>> FindIds(IEnumerable<string> names);
    }
}
