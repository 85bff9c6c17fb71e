/*
 * Chooses a serialization surrogate per type: exceptions get one shared ExceptionSurrogate built
 * from the whitelist, types assignable to a map key get that key's surrogate, and others get none.
 * It cannot be chained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Eltador.Remote;

/// <summary>
/// Surrogate selector to preserve <see cref="ObjectReference"/> inside exceptions.
/// </summary>
internal class SurrogateSelectorForExceptionSerialization : ISurrogateSelector
{
	private readonly ISerializationSurrogate _exceptionSurrogate;
	private readonly Dictionary<Type, ISerializationSurrogate> _objectRefSurrogates;

	public SurrogateSelectorForExceptionSerialization(Dictionary<Type, ISerializationSurrogate> objectRefSurrogates, Predicate<Type> typeWhitelist)
	{
		_objectRefSurrogates = objectRefSurrogates;
		_exceptionSurrogate = new ExceptionSurrogate(typeWhitelist);
	}

	public void ChainSelector(ISurrogateSelector selector) => throw new NotSupportedException();

	public ISurrogateSelector? GetNextSelector() => null;

	public ISerializationSurrogate? GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector? selector)
	{
		selector = this;
		// Checked first, so exceptions never reach the map lookup below.
		if (typeof(Exception).IsAssignableFrom(type))
		{
			return _exceptionSurrogate;
		}

		// The first key, in dictionary enumeration order, that the type equals or derives from
		// wins.
		foreach (var surrogate in _objectRefSurrogates)
		{
			if (surrogate.Key.IsAssignableFrom(type))
			{
				return surrogate.Value;
			}
		}

		return null;
	}
}
