/*
 * Assigns source to a referenced target only when it differs and returns whether the target
 * changed, for Revit elements and documents.
 */
using Autodesk.Revit.DB;

namespace MaterialConversion {
    public static class ReferenceExtensions {
        public static bool SetIfChanged<T>(this T source, ref T target) where T : Element
        {
            // A stale source (IsValidObject false) throws, while a stale target is replaced
            // unconditionally and reported as changed. Otherwise object.Equals decides, so two
            // nulls give false.
            if (source != null)
            {
                if (!source.IsValidObject)
                {
                    throw new System.ArgumentException(StringResources.ReadString(4972), StringResources.ReadString(5001));
                }
            }

            if (target != null)
            {
                if (!target.IsValidObject)
                {
                    target = source;
                    return true;
                }
            }

            if (!object.Equals(target, source))
            {
                target = source;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Repeats the same steps for Document, which the Element constraint of the generic
        /// overload does not admit.
        /// </summary>
        public static bool SetIfChanged(this Document source, ref Document target) {
            if (source != null) {
                if (!source.IsValidObject) {
                    throw new System.ArgumentException(StringResources.ReadString(4972), StringResources.ReadString(5001));
                }
            }
            if (target != null) {
                if (!target.IsValidObject) {
                    target = source;
                    return true;
                }
            }

            if (!object.Equals(target, source)) {
                target = source;
                return true;
            }
            return false;
        }
    }
}
