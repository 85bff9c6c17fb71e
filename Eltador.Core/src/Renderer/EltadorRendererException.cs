using System;
using Eltador.RendererApi;

namespace Eltador.Renderer;

/// <summary>
/// A renderer call that did not succeed: carries the renderer's result code.
/// </summary>
public class EltadorRendererException : Exception
{
	public EltadorRendererException(EltadorResult errorCode, string message, Exception innerException = null)
		: base(message, innerException)
	{
		ErrorCode = errorCode;
	}

	public EltadorResult ErrorCode { get; }
}
