/*
 * Outcome of a BCF import: its state, the archive's project name and any invalid topics.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Collaboration.Bcf
{
    public class BcfImportResult
    {
        public BcfImportStates State { get; set; }
        public string BcfProjectName { get; set; }
        public IEnumerable<(Guid Guid, string Name)> InvalidIssues { get; set; }
    }
}
