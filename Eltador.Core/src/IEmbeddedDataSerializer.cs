namespace Eltador
{
    /// <summary>
    /// Turns a named payload into the string stored in a document and back.
    /// </summary>
    public interface IEmbeddedDataSerializer<TPayload>
    {
        string Serialize(EmbeddedData<TPayload> data);

        EmbeddedData<TPayload> Deserialize(string jsonSerializedData);

        string ExtractEmbeddedName(string jsonSerializedData);
    }
}
