/*
 * Immutable pairing of a name with a typed payload, both set only through the constructor.
 */
namespace Eltador
{
    public class EmbeddedData<TPayload>
    {
        public EmbeddedData(string name, TPayload payload)
        {
            Name = name;
            Payload = payload;
        }

        public string Name { get; }
        public TPayload Payload { get; }
    }
}
