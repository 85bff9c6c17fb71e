/*
 * Signals a failed preset write; the message is built from the preset name, and the cause is kept
 * as the inner exception.
 */
using System;
using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings
{
    public class PresetWriteException : PresetException
    {
        public PresetWriteException(PresetReference preset, ICadDocument document, Exception innerException)
            : base(preset, document, $"An error occurred while writing preset '{preset.Name}'.", innerException)
        {
        }
    }
}
