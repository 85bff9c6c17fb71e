/*
 * Issue zone with id, name and WPF colour; Name is virtual so a subclass can supply its own value,
 * as the unset zone does.
 */
using System.Windows.Media;

namespace Eltador.Collaboration.BimTrack
{
    public class BimTrackIssueZone
    {
        public int Id { get; }
        public virtual string Name { get; }
        public Color Color { get; }
        
        public BimTrackIssueZone(int id, string name, Color color)
        {
            Id = id;
            Name = name;
            Color = color;
        }
    }
}
