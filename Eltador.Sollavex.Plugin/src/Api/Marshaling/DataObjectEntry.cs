/*
 * Pairs a data object's identifier with its metadata for interop; Unmarshal unmarshals both parts
 * and builds the model entry from them.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct DataObjectEntry
    {
        public readonly DataObjectIdentifier Id;
        public readonly DataObjectMetadata Metadata;

        public DataObjectEntry(
            DataObjectIdentifier id,
            DataObjectMetadata metadata)
        {
            Id = id;
            Metadata = metadata;
        }

        public Models.DataObjectEntry Unmarshal() => new(Id.Unmarshal(), Metadata.Unmarshal());
    }
}
