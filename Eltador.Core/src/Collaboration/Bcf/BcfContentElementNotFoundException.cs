/*
 * Exception raised when an expected part of a BCF archive cannot be read; its message names that
 * part.
 */
using System;

namespace Eltador.Collaboration.Bcf
{
    public class BcfContentElementNotFoundException : Exception
    {
        public BcfContentElementNotFoundException(string missingElement)
            : base(missingElement)
        {
        }
        
    }
}
