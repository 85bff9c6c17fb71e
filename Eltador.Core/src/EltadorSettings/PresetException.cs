/*
 * Abstract base for preset failures that carries the preset reference and the CAD document
 * involved, along with the message and inner exception.
 */
using System;
using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings
{
    public abstract class PresetException : ApplicationException
    {
        public PresetReference Preset { get; }
        public ICadDocument Document { get; }

        protected PresetException(PresetReference preset, ICadDocument document, string message, Exception innerException)
            :base(message, innerException)
        {
            Preset = preset;
            Document = document;
        }
    }
}
