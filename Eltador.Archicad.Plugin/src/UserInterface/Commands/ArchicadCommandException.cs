/*
 * Exception for command failures that should reach the user as a message box. It carries optional
 * headline and title text and a severity that chooses the kind of box.
 */
using Eltador.Archicad.ArchicadApi.Exceptions;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class ArchicadCommandException : ArchicadInternalException
{
    public ErrorLevel Severity { get; }
    public string Title { get; }
    public string Headline { get; }

    /// <summary>
    /// Argument order is message, headline, title, severity. The severity defaults to Error when it
    /// is not given.
    /// </summary>
    public ArchicadCommandException(string message, string? headline=null, string? title=null, ErrorLevel severity = ErrorLevel.Error) : base(message)
    {
        Headline = headline;
        Title = title;
        Severity = severity;
    }

    /// <summary>
    /// Values not listed here make MapToMessageBoxType throw.
    /// </summary>
    public enum ErrorLevel
    {
        Info = -3,
        Warning = -2,
        Error = -1,
    }
}
