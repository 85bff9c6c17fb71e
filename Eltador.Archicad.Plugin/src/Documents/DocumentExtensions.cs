/*
 * Lets shared ICadDocument code check access. The cast throws InvalidCastException for any
 * document that is not an ArchicadDocument.
 */
using Eltador.Cad.Documents;

namespace Eltador.Archicad.Plugin.Documents;

internal static class DocumentExtensions
{
    public static void VerifyAccess(this ICadDocument document)
    {
        ((ArchicadDocument) document).VerifyAccess();
    }
}
