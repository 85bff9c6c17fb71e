namespace Eltador.Gui.Settings
{
    /// <summary>
    /// Why (part of) a preset could not be applied.
    /// </summary>
    public interface ISettingsApplicationConflict
    {
        string Reason { get; }
    }
}
