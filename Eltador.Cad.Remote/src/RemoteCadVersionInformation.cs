/*
 * Holds two version strings received from the remote side and returns them unchanged: one semantic
 * form and one separately formatted informational form.
 */
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    /// <summary>
    /// Being a record, two instances holding the same pair of strings compare equal.
    /// </summary>
    public record RemoteCadVersionInformation : ICadVersionInformation
    {
        private readonly string _semanticString;
        private readonly string _cadSpecificallyFormattedString;

        public RemoteCadVersionInformation(string semanticString, string cadSpecificallyFormattedString)
        {
            _semanticString = semanticString;
            _cadSpecificallyFormattedString = cadSpecificallyFormattedString;
        }

        public string ToSemanticString() => _semanticString;
        public string ToInformationalString() => _cadSpecificallyFormattedString;
    }
}
