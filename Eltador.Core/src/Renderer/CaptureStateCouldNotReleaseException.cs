/*
 * Exception whose message is the given releasable state text.
 */
using System;

namespace Eltador.Renderer;

public class CaptureStateCouldNotReleaseException : Exception
{
	public CaptureStateCouldNotReleaseException(string releasableState)
		: base(releasableState)
	{
	}
}
