using System.Collections.Generic;
using System.Windows;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Footprint outlines of the CAD model seen from above, one closed path of points in metres
    /// each, as the site context map draws them around the model centre.
    /// </summary>
    public interface ICadModelOutlines : IEnumerable<IEnumerable<Point>>
    {
    }
}
