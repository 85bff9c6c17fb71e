/*
 * Provides shared placeholder objects for an unset user, custom attribute, phase or zone, plus an
 * unset group label. Each placeholder uses id -1, passes null and default for the other
 * constructor values, and overrides Name to return the localized unset text, read on each access
 * rather than stored.
 */
using Eltador.Localization;

namespace Eltador.Collaboration.BimTrack
{
    public static class BimTrackUnsetElements
    {
        public static string UnsetGroup => Localization.BimTrack.UnsetValue;

        /// <summary>
        /// Each property is created once at type initialization, so every caller gets the same
        /// instance and can compare by reference.
        /// </summary>
        public static BimTrackCustomAttributeValue UnsetCustomAttribute { get; } = new UnsetBimTrackCustomAttribute();

        public static CollaborationUser UnsetUser { get; } = new UnsetCollaborationUser();

        public static BimTrackIssuePhase UnsetPhase { get; } = new UnsetBimTrackPhase();

        public static BimTrackIssueZone UnsetZone { get; } = new UnsetBimTrackZone();

        private class UnsetCollaborationUser : CollaborationUser
        {
            public override string Name => Localization.BimTrack.UnsetValue;

            public UnsetCollaborationUser() : base(-1, null, null, default)
            {
            }
        }

        private class UnsetBimTrackCustomAttribute : BimTrackCustomAttributeValue
        {
            public override string Name => Localization.BimTrack.UnsetValue;

            public UnsetBimTrackCustomAttribute() : base(-1, null, default)
            {

            }
        }

        private class UnsetBimTrackPhase : BimTrackIssuePhase
        {
            public override string Name => Localization.BimTrack.UnsetValue;

            public UnsetBimTrackPhase() : base(-1, null, default)
            {

            }
        }
        
        private class UnsetBimTrackZone : BimTrackIssueZone
        {
            public override string Name => Localization.BimTrack.UnsetValue;

            public UnsetBimTrackZone() : base(-1, null, default)
            {

            }
        }
    }
}
