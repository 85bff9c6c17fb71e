/*
 * Declares a contract that builds process start information from a command-line argument string.
 */
using System.Diagnostics;

namespace Eltador.Cad.Remote
{
    public interface IProcessStartInfoProvider
    {
        ProcessStartInfo GetProcessStartInfo(string arguments);
    }
}
