/*
 * Exception whose message is the given occupying state text.
 */
using System;

namespace Eltador.Renderer;

public class CaptureStateCouldNotOccupyException : Exception
{
	public CaptureStateCouldNotOccupyException(string occupyingState)
		: base(occupyingState)
	{
	}
}
