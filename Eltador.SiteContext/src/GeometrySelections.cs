/*
 * Bit flags for choosing geometry categories; for example, Buildings | Streets equals 3.
 */
using Eltador.SiteContext.DataTypes;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.SiteContext
{
    [Flags]
    public enum GeometrySelections
    {
        Buildings = 1 << 0,
        Streets = 1 << 1,
        Landmarks = 1 << 2,
        Topography = 1 << 3,
    }
}
