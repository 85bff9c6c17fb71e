namespace Eltador.Core.Gui;

/// <summary>
/// A clearable input text box used to type search queries; it takes the look of
/// <see cref="ClearableInputTextBox"/>.
/// </summary>
public class SearchBox : ClearableInputTextBox
{
}
