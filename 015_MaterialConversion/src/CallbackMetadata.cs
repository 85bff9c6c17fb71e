/*
 * Value struct holding a request id, a sequence and flags, passed first to each callback delegate.
 */
using Eltador.Sollavex.Plugin.Models;
using System;
using System.Runtime.InteropServices;

namespace MaterialConversion {
    public struct CallbackMetadata {
        public Guid RequestId;
        public UInt64 Sequence;
        public UInt64 Flags;
    }
}
