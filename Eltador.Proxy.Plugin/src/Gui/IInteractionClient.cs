namespace Eltador.Gui
{
    /// <summary>
    /// A view model that asks the user through an interaction provider of its own.
    /// </summary>
    public interface IInteractionClient
    {
        IInteractionProvider InteractionProvider { get; }
    }
}
