using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Eltador.Remote;

/// <summary>
/// Counterpart to <see cref="SurrogateSelectorForExceptionSerialization"/>.
/// Exceptions are generally readonly, so we only care about <see cref="ObjectReference"/>s
/// and can skip the rest.
/// </summary>
internal class SurrogateSelectorForExceptionDeserialization : ISurrogateSelector
{
	private readonly Dictionary<Type, ISerializationSurrogate> _objectRefSurrogates;

	public SurrogateSelectorForExceptionDeserialization(Dictionary<Type, ISerializationSurrogate> objectRefSurrogates)
	{
		// Keys are turned into the nested placeholder type for each T, matching the type the
		// serializing surrogate recorded.
		_objectRefSurrogates = objectRefSurrogates.ToDictionary(x => typeof(ObjectReferenceSurrogate<>.ObjectReference).MakeGenericType(x.Key), x => x.Value);
	}

	/// <summary>
	/// This selector is always the end of the chain; chaining is not supported.
	/// </summary>
	public void ChainSelector(ISurrogateSelector selector) => throw new NotSupportedException();

	public ISurrogateSelector? GetNextSelector() => null;

	/// <summary>
	/// Only exact placeholder types match; every other type returns null and is deserialized
	/// normally.
	/// </summary>
	public ISerializationSurrogate? GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector? selector)
	{
		selector = this;
		if (_objectRefSurrogates.TryGetValue(type, out var surrogate))
		{
			return surrogate;
		}

		return null;
	}
}
