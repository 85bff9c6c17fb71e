namespace Eltador.Archicad.Plugin.Threading;

using Eltador.Threading;
using System;

// Interface for dispatching tasks to allowed Archicad API calling context.
public interface IArchicadDispatcher : ICadDispatcher, IDisposable
{
	// Verify access in the calling thread. Throws exception on failure.
	void VerifyAccess();
}
