using System.Windows;
using GlmSharp;

namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// The map controls work in WPF points, the site context's tile-space converter in dvec2 (x is
	/// the longitude or tile column, y the latitude or tile row).
	/// </summary>
	internal static class TileSpacePoints
	{
		public static Point ToPoint(this dvec2 vector) => new Point(vector.x, vector.y);

		public static dvec2 ToDvec2(this Point point) => new dvec2(point.X, point.Y);
	}
}
