/*
 * Immutable issue type holding a numeric id, a display name and a WPF colour, all fixed at
 * construction.
 */
using System.Windows.Media;

namespace Eltador.Collaboration.BimTrack
{
    public class BimTrackIssueType
    {
        public int Id { get; }
        public string Name { get; }
        public Color Color { get; }
        
        public BimTrackIssueType(int id, string name, Color color)
        {
            Id = id;
            Name = name;
            Color = color;
        }
    }
}
