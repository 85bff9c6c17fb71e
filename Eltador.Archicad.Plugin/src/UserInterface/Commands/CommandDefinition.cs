/*
 * Base for every menu and toolbar command. It holds the texts and state the UI layer reads, a
 * CommandChanged event that tells the UI to refresh, and a helper that ties the enabled state to
 * whether a document is active.
 */
using Eltador.Cad.Documents;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public abstract class CommandDefinition
{
    public string Title { get; protected set; } = string.Empty;

    public string HelpText { get; protected set; } = string.Empty;

    public string Prompt { get; protected set; } = string.Empty;

    public string? IconName { get; init; }

    public bool IsChecked { get; protected set; }

    public bool IsEnabled { get; protected set; } = true;

    public bool IsToggleCommand { get; protected init; }

    public event EventHandler? CommandChanged;

    public abstract Task ExecuteAsync();
    protected void RaiseCommandChanged() => CommandChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Enables the command only while an active document exists. It raises CommandChanged only when
    /// the enabled value actually flips, so repeated calls with no change cause no menu or toolbar
    /// refresh.
    /// </summary>
    protected void UpdateEnabledState(ICadDocuments documents)
    {
        var isEnabled = IsEnabled;
        IsEnabled = documents.ActiveDocument is not null;

        if (isEnabled != IsEnabled)
        {
            RaiseCommandChanged();
        }
    }
}
