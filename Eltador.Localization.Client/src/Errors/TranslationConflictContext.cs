/*
 * Carries the term, culture and text involved in a translation conflict.
 */
using System.Globalization;
using Eltador.WebServices.Errors;

namespace Eltador.Localization.Errors;

public class TranslationConflictContext : ConflictContext
{
    public Guid TermGuid { get; set; }

    public CultureInfo IsoCode { get; set; }

    public string Text { get; set; }
}
