/*
 * An exception for command failures that carries a headline, a title and a severity besides the
 * message, and is built through the base class's protected message constructor.
 */
namespace Eltador.Archicad.Plugin.Exceptions
{
    public class ArchicadCommandException : ArchicadInternalException
    {
        public enum ErrorLevel
        {
            Error = -1,
            Warning = -2,
            Info = -3
        }

        public ErrorLevel Severity { get; }
        public string Title { get; }
        public string Headline { get; }


        /// <summary>
        /// Headline and title stay null unless they are given, and severity defaults to Error.
        /// </summary>
        public ArchicadCommandException(string message, string headline = null, string title = null, ErrorLevel severity = ErrorLevel.Error) : base(message)
        {
            Headline = headline;
            Title = title;
            Severity = severity;
        }
    }
}
