// Stand-in for the Revit API (Autodesk.Revit.Exceptions), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception
    {
        public ApplicationException() { }

        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException() { }

        public ArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException() { }

        public InvalidOperationException(string message) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() { }

        public OperationCanceledException(string message) : base(message) { }
    }

    public class InternalException : ApplicationException
    {
        public InternalException() { }

        public InternalException(string message) : base(message) { }
    }

    public class ExternalApplicationException : ApplicationException
    {
        public ExternalApplicationException() { }

        public ExternalApplicationException(string message) : base(message) { }
    }
}
