/*
 * Identifies Revit releases, with UNKNOWN first so that it is the enum's default value of zero;
 * the enum is marked serializable.
 */
using System;

namespace Eltador.Revit.Plugin.Revit
{
    [Serializable]
    public enum RevitVersion
    {
        UNKNOWN,

        REVIT2014,
        REVIT2015,
        REVIT2016,
        REVIT2017,
        REVIT2017_1,
        REVIT2018,
        REVIT2019,
        REVIT2020,
        REVIT2021,
        REVIT2022,
        REVIT2023,
        REVIT2024
    }
}
