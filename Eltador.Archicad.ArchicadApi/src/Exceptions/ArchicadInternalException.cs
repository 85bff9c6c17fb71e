/*
 * Raised for failed host API calls, with a message built from a HostApiErrCode and optionally the
 * called method's name, or wrapping an inner exception.
 */
using System;

namespace Eltador.Archicad.ArchicadApi.Exceptions
{
    public class ArchicadInternalException : InvalidOperationException
    {
        public ArchicadInternalException(HostApiErrCode errorCode) : base($"Call to native method failed with error code {errorCode}") { }

        public ArchicadInternalException(HostApiErrCode errorCode, string methodName) : base($"Call to {methodName} failed with error code {errorCode}") { }

        /// <summary>
        /// A null message falls back to a generic text; the protected Exception-only constructor
        /// relies on this.
        /// </summary>
        public ArchicadInternalException(string? message, Exception inner) : base(message ?? "An exception was thrown during API access.", inner) { }

        protected ArchicadInternalException(string message) : base(message) { }

        protected ArchicadInternalException(Exception inner) : this(null, inner) { }
    }
}
