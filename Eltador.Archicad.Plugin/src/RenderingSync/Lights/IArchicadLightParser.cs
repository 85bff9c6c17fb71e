/*
 * Tries to build an exported light and its transformation matrix from host light data and named
 * parameter values, returning whether this succeeded.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Archicad.Plugin.RenderingSync.Lights;

public interface IArchicadLightParser
{
    bool TryParseLight(
        LightParams light,
        IEnumerable<KeyValuePair<string, object>> parameters,
        out dmat4 transformation,
        out ExportedLight resultLight);
}
