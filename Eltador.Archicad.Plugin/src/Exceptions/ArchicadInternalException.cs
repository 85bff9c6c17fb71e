/*
 * An InvalidOperationException for failed native host API calls, whose message includes the
 * HostApiErrCode and, optionally, the method name.
 */
using System;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.Exceptions
{
    public class ArchicadInternalException : InvalidOperationException
    {
        public ArchicadInternalException(HostApiErrCode errorCode) :
            base($"Call to native method failed with error code {errorCode}")
        {
        }

        public ArchicadInternalException(HostApiErrCode errorCode, string methodName) :
            base($"Call to {methodName} failed with error code {errorCode}")
        {
        }

        /// <summary>
        /// This constructor is protected, so only subclasses can supply a free-form message.
        /// </summary>
        protected ArchicadInternalException(string message) : base(message)
        {
        }
    }
}
