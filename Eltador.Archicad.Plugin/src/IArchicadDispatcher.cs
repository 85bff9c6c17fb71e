/*
 * Adds VerifyAccess and disposal to the shared CAD dispatcher.
 */
using Eltador.Threading;

namespace Eltador.Archicad.Plugin;

public interface IArchicadDispatcher : ICadDispatcher, IDisposable
{
    void VerifyAccess();
}
