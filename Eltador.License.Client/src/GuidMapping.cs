/*
 * Pairs a source Guid with a target Guid in a mutable holder; the properties read and write the
 * backing fields directly, with no checks, so either side can be replaced at any time.
 */
using System;

namespace LicenseClient
{
    public class GuidMapping
    {
        private Guid sourceGuid;
        private Guid targetGuid;

        public Guid SourceGuid
        {
            get
            {
                return sourceGuid;
            }
            set
            {
                sourceGuid = value;
            }
        }

        public Guid TargetGuid
        {
            get
            {
                return targetGuid;
            }
            set
            {
                targetGuid = value;
            }
        }
    }
}
