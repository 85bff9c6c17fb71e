using System.Runtime.Serialization;

namespace Eltador.Remote;

/// <summary>
/// Serialization surrogate to preserve object reference information contained inside exceptions.
/// </summary>
/// <typeparam name="T">The exact type of the object reference</typeparam>
internal class ObjectReferenceSurrogate<T> : ISerializationSurrogate where T : class
{
	public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
	{
		// The streaming context must carry a SerializationContext, or this cast throws.
		var serializationContext = (ExceptionSerializer.SerializationContext)context.Context;
		// Written as a placeholder type so the receiving side picks this surrogate back up by that
		// type.
		info.SetType(typeof(ObjectReference));
		var objectReference = serializationContext.Context.GetObjectId((T)obj);
		info.AddValue("Id", objectReference.Value);

		// fixes WeakReferences
		serializationContext.KeepAlive(obj);
	}

	public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector? selector)
	{
		var deserializationContext = (ExceptionSerializer.DeserializationContext)context.Context;
		// The id came from the sending process, so it is marked as written there before being
		// resolved locally.
		var id = ObjectId.WrittenByOtherProcess(info.GetInt64("Id"));
		// Blocks until the object is resolved, because surrogate callbacks are synchronous.
		return deserializationContext.Context.GetObjectAsync<T>(id).GetAwaiter().GetResult();
	}

	/// <summary>
	/// Alternate <see cref="ObjectReference"/> type. Used to avoid recursion
	/// when serializing exceptions.
	/// </summary>
	public sealed class ObjectReference { }
}
