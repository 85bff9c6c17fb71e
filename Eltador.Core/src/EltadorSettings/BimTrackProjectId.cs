using Newtonsoft.Json;

namespace Eltador.BimTrack.Integration
{
    /// <summary>
    /// A BIM Track project together with the hub that holds it.
    /// </summary>
    public readonly struct BimTrackProjectId
    {
        [JsonConstructor]
        public BimTrackProjectId(int hubId, int projectId)
        {
            HubId = hubId;
            ProjectId = projectId;
        }

        public int HubId { get; }

        public int ProjectId { get; }
    }
}
