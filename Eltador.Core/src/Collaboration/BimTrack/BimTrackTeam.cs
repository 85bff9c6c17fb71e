/*
 * Immutable team record with id, name, and a flag saying whether the team is the user's own.
 */
namespace Eltador.Collaboration.BimTrack
{
    public class BimTrackTeam
    {
        public int Id { get; }
        public string Name { get; }
        public bool IsUserTeam { get; }

        public BimTrackTeam(int id, string name, bool isUserTeam)
        {
            Id = id;
            Name = name;
            IsUserTeam = isUserTeam;
        }
    }
}
