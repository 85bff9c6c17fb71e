using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using System;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    /// <summary>
    /// Revit specific <see cref="DataObjectIdentifier"/> for document id/scope pairs.
    /// </summary>
    public record DocumentDataIdentifier(Guid Id, string Scope)
    {
        /// <summary>Allow implicit conversion from <see cref="DataObjectIdentifier"/> to <see cref="DocumentDataIdentifier"/>.</summary>
        /// <param name="dataObjectIdentifier"><see cref="DataObjectIdentifier"/> to convert.</param>
        public static implicit operator DocumentDataIdentifier(DataObjectIdentifier dataObjectIdentifier) =>
            new(dataObjectIdentifier.Id, dataObjectIdentifier.Scope);

        /// <summary>Converts the current <see cref="DocumentDataIdentifier"/> to a <see cref="DataObjectIdentifier"/>.</summary>
        /// <param name="document"><see cref="ICadDocument"/> to associate with the <see cref="DataObjectIdentifier"/>.</param>
        /// <returns>The <see cref="DataObjectIdentifier"/> corresponding to the current object.</returns>
        public DataObjectIdentifier ToDataObjectId(ICadDocument document) => new(document, Id, Scope);
    }
}
