using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GlmSharp;

namespace Eltador.SiteContext
{
    /// <summary>
    /// The renderer's footprint paths as map outlines. North (+y) points up on the map, whose y
    /// axis grows downwards, so y is negated.
    /// </summary>
    public class CadModelOutlines : ICadModelOutlines
    {
        private readonly IReadOnlyCollection<Point[]> _outlines;

        public CadModelOutlines(IEnumerable<IEnumerable<vec2>> paths)
        {
            _outlines = paths.Select(path => path.Select(v => new Point(v.x, -v.y)).ToArray()).ToArray();
        }

        public IEnumerator<IEnumerable<Point>> GetEnumerator() => _outlines.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
