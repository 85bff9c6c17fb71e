/*
 * Lists known Revit releases. UNKNOWN holds 0, the default of an unset field, and the other
 * members are numbered implicitly in declaration order, so inserting a member shifts every later
 * value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.Revit.Plugin.Revit
{
   [Serializable]
   [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "It makes a difference if you write 'RV' or 'Rv'.")]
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
      REVIT2024,
      REVIT2025
   }
}
