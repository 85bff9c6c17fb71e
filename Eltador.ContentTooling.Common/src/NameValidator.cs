using System.Collections.Generic;
using Eltador.Helper;
using System;

namespace Eltador.ContentTooling.Common
{
    public static class NameValidator
    {
        /// <summary>
        /// Validates the target name preserving the base name if possible
        /// </summary>
        /// <param name="target">Name to be checked for availability</param>
        /// <param name="targetCollection">Collection to check the availability in</param>
        /// <param name="separatorString">String that is used as separator in case of duplicates</param>
        /// <returns>A string denoting a valid name and the actual valid state</returns>
        public static(bool isValid, string validName)
            ValidateAvailabilityPreserveNumericSuffix(string target,
                ISet<string> targetCollection,
                string separatorString = "_")
        {
            // Validate
            var baseName = NameHelper.GetBaseName(target, separatorString);
            var validName = NameHelper.GetNextValidIndexName(targetCollection, baseName, separatorString);
            // The name is valid only when the first free name derived from its base name is the
            // target itself. When it is valid, validName is empty and callers keep the target.
            var validationStatus = validName == target;
            // Forward Result
            return (validationStatus, validationStatus ? string.Empty : validName);

        }
    }
}
