/*
 * Assigns a Revit element or document into a reference and reports whether the stored value
 * changed. It throws when the new value is no longer valid.
 */
using System;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.ExtensionMethods
{
    public static class RevitElementExtensionMethods
    {
        public static bool OverwriteIn<T>(this T value, ref T reference) where T: Element
        {
            if (value != null && !value.IsValidObject)
            {
                throw new ArgumentException("Invalid object", nameof(value));
            }

            // A stale reference is always replaced and counts as a change, even when value is
            // null. This check runs before Equals is tried on the reference.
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

        /// <summary>
        /// Applies the same rules to Document, which the Element constraint does not cover.
        /// </summary>
        public static bool OverwriteIn(this Document value, ref Document reference)
        {
            if (value != null && !value.IsValidObject)
            {
                throw new ArgumentException("Invalid object", nameof(value));
            }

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
