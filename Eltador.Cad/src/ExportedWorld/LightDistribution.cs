/*
 * Lists three light distributions numbered from 1, so the default 0 matches none.
 */
namespace Eltador.Cad.ExportedWorld;

public enum LightDistribution
{
    SPHERICAL = 1,
    HEMISPHERICAL,
    SPOT
}
