using System;

namespace Eltador.Renderer;

/// <summary>
/// The renderer is not running, so the requested renderer call could not be made.
/// </summary>
public class EltadorNotStartedException : Exception
{
	public EltadorNotStartedException()
		: base("The renderer is not started.")
	{
	}
}
