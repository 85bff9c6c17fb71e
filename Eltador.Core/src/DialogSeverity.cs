namespace Eltador
{
    /// <summary>
    /// How a dialog requested through <see cref="IInteractionProvider"/> is marked.
    /// </summary>
    public enum DialogSeverity
    {
        None,
        Informational,
        Question,
        Warning,
        Error
    }
}
