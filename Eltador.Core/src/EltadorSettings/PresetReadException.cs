/*
 * Signals a failed preset read; the message is built from the preset name, and the cause is kept
 * as the inner exception.
 */
using System;
using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings
{
    public class PresetReadException : PresetException
    {
        public PresetReadException(PresetReference preset, ICadDocument document, Exception innerException)
            : base(preset, document, $"An error occurred while reading preset '{preset.Name}'.", innerException)
        {
        }
    }
}
