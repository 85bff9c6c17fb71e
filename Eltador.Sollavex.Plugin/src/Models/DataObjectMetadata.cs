/*
 * Immutable record of a timestamp, deletion and sharing flags, and object Guid.
 */
using System;

namespace Eltador.Sollavex.Plugin.Models;

public record DataObjectMetadata(
    long Timestamp,
    bool IsDeleted,
    bool IsShared,
    Guid ObjectId
);
