namespace Eltador.WebServices;

/// <summary>
/// A text to look for in a record's text (any language of a localized text); case is ignored.
/// </summary>
public class SearchTerm
{
    public string Value { get; set; }

    public static implicit operator SearchTerm(string value) => value == null ? null : new SearchTerm { Value = value };
}
