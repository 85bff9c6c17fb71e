/*
 * Init-only project name and creation time for a failed standalone migration.
 */
using System;

namespace Eltador.Gui.Uploads
{
    public class FailedStandaloneMigrationViewModel
    {
        public string ProjectName { get; init; }
        public DateTime TimeOfCreation { get; init; }
    }
}
