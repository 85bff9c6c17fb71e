/*
 * Tries to turn light parameters and a name-value parameter list into an exported light and its
 * transformation matrix.
 */
using System.Collections.Generic;
using Eltador.Archicad.ArchicadApi;
using Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Lights
{
    public interface IArchicadLightParser
    {
        bool TryParseLight(LightParams light, IEnumerable<KeyValuePair<string, object>> parameters, out dmat4 transformation, out ExportedLight resultLight);
    }
}
