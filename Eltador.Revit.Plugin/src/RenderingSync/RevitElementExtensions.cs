/*
 * Assignment helpers that replace a stored Revit element or document reference and report whether
 * it changed, treating a stale stored reference as always needing replacement.
 */
using Autodesk.Revit.DB;
using System;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public static class RevitElementExtensions
    {
        /// <summary>
        /// Do not use null coalescing assignment ??= on Revit elements because it doesn't check IsValidObject.
        /// </summary>
        /// <returns>true if set the new value</returns>
        public static bool OverwriteIn<T>(this T value, ref T reference) where T : Element
        {
            // An invalid new value throws ArgumentException; null is allowed and clears the
            // reference.
            if (value != null && !value.IsValidObject) { throw new ArgumentException("Invalid object", nameof(value)); }

            // A stale stored reference is replaced and reports true even when value is null.
            if (reference != null && !reference.IsValidObject)
            {
                reference = value;
                return true;
            }
            // This is the static object.Equals, so null over null returns false, and null
            // replacing a valid element returns true.
            if (!Equals(reference, value))
            {
                reference = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the generic overload, for Document, which is not an Element and so cannot
        /// use it.
        /// </summary>
        public static bool OverwriteIn(this Document value, ref Document reference)
        {
            if (value != null && !value.IsValidObject) { throw new ArgumentException("Invalid object", nameof(value)); }

            if (reference != null && !reference.IsValidObject)
            {
                reference = value;
                return true;
            }
            if (!Equals(reference, value))
            {
                reference = value;
                return true;
            }
            return false;
        }
    }
}
