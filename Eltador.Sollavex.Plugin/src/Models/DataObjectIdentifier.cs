using System;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using JetBrains.Annotations;

namespace Eltador.Sollavex.Plugin.Models;

public record DataObjectIdentifier(Guid Id, string Scope, EltadorDataTagTypes TagType)
{
    public DataObjectIdentifier(Cad.EmbeddedData.DataObjectIdentifier id, EltadorDataTagTypes tagType)
        : this(id.Id, id.Scope, tagType) { }

    [Pure]
    public Cad.EmbeddedData.DataObjectIdentifier ToDataObjectId(ICadDocument document)
    {
        // The shared identifier takes no tag type (nor the document), so TagType is lost here and must be
        // supplied again when converting back.
        return new Cad.EmbeddedData.DataObjectIdentifier(Id, Scope);
    }

    [Pure]
    public Api.Marshaling.DataObjectIdentifier Marshal()
    {
        // Unlike ToDataObjectId, the host form keeps TagType alongside Id and Scope.
        return new Api.Marshaling.DataObjectIdentifier(Id, Scope, TagType);
    }

    public override string ToString()
    {
        return $"{TagType}/{Id}/{Scope}";
    }
}
