/*
 * Pairs a data object's identifier with its metadata as an immutable record.
 */
namespace Eltador.Sollavex.Plugin.Models;

public record DataObjectEntry(
    DataObjectIdentifier Id,
    DataObjectMetadata Metadata
);
