using System;
using System.Runtime.Serialization;

namespace Eltador.Remote;

/// <summary>
/// Serialization surrogate to preserve <see cref="ObjectReference"/> information contained
/// inside exceptions.
/// </summary>
internal class ExceptionSurrogate : ISerializationSurrogate
{
	/// <summary>
	/// Asked for each type from the runtime type up; the first type it accepts is the type written
	/// to the stream.
	/// </summary>
	private readonly Predicate<Type> _typeWhitelist;

	public ExceptionSurrogate(Predicate<Type> typeWhitelist)
	{
		_typeWhitelist = typeWhitelist;
	}

	public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
	{
		var exception = (Exception)obj;
		// The exception writes its own fields first; only the recorded type is replaced
		// afterwards.
		exception.GetObjectData(info, context);
		AdjustClassName(exception, info);
	}

	private void AdjustClassName(Exception ex, SerializationInfo info)
	{
		var type = ex.GetType();
		// The walk stops at Exception even when it is not accepted, so the loop always ends and
		// the receiver sees at least an Exception.
		while (type != typeof(Exception) && !_typeWhitelist(type))
		{
			type = type.BaseType;
		}

		info.SetType(type);
	}

	// Exceptions are generally readonly, so deserialization should never happen.
	public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector? selector) =>
		throw new NotSupportedException();
}
