/*
 * Name-based parameter lookups on a FamilySymbol. TryGetParameter takes the first parameter that
 * GetParameters returns for the name. TryGetStringParameter builds on it and succeeds only when
 * that parameter has a value.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace App
{
    public static class ParameterExtensions
    {
        #region Public Methods

        public static bool TryGetStringParameter(this FamilySymbol Element, string ParameterName, out string FirstString)
        {
            Parameter SymbolIDParameter;

            if (Element.TryGetParameter (ParameterName, out SymbolIDParameter))
            {
                // A parameter that exists but has no value counts as a failure, and the out string
                // is null.
                if (SymbolIDParameter?.HasValue == true)
                {
                    FirstString = SymbolIDParameter.AsString();
                    return true;
                }
            }

            FirstString = null;
            return false;
        }

        public static bool TryGetParameter(this FamilySymbol Element, string ParameterName, out Parameter Parameter)
        {
            IList<Parameter> FamilyInstanceParameters = Element.GetParameters (ParameterName);
            // When several parameters share the name, the first one wins; if there is none, the
            // method returns false.
            Parameter = FamilyInstanceParameters.FirstOrDefault();

            return Parameter != null;
        }

        #endregion
    }
}
