/*
 * Declares reading panorama server states for a collection of string server ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseClient
{
    public interface IPanoramaStateService
    {
        Task<IEnumerable<Eltador.Panorama.PanoramaServerStateData>> GetServerStates(ICollection<String> serverIds);
    }
}
