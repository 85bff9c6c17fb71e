/*
 * Abstract base deriving from ObservableObject that adds no members of its own.
 */
namespace Eltador.Gui.Settings
{
    public abstract class SettingsPageViewModelBase : ObservableObject
    {
    }
}
