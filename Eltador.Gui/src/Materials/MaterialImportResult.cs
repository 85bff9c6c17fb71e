/*
 * Holds the outcome of a material import: whether it succeeded and, when built through the public
 * constructor, a required non-null entry id.
 */
using Eltador.Materials.Listing;
using System;

namespace Eltador.Gui.Materials
{
    public class MaterialImportResult
    {
        /// <summary>
        /// Shared failure instance, built through the private constructor, so its MaterialEntryId
        /// stays null.
        /// </summary>
        public static MaterialImportResult FailedResult { get; } = new MaterialImportResult
        {
            Succeeded = false
        };

        public bool Succeeded { get; private set; }

        public MaterialEntryId MaterialEntryId { get; private set; }

        public MaterialImportResult(MaterialEntryId entryId, bool succeeded = true)
        {
            if (entryId == null)
            {
                throw new ArgumentNullException(nameof(entryId));
            }
            MaterialEntryId = entryId;
            Succeeded = succeeded;
        }

        private MaterialImportResult()
        {
        }
    }
}
