using System.Windows.Media;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Reperesents issue priorities of a BIMTrack issue.
	/// </summary>
	public class BimTrackIssuePriority
	{
		/// <summary>
		/// Issue priority unique identifier.
		/// </summary>
		public int Id { get; }

		/// <summary>
		/// Issue priority visible name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Issue priority color defined by the administrator.
		/// </summary>
		public Color Color { get; }

		/// <summary>
		/// Issue priority order - defined in the administration.
		/// </summary>
		public int Order { get; }

		/// <summary>
		/// Creates a BimTrack issue priority.
		/// </summary>
		/// <param name="id">Issue priority unique identifier.</param>
		/// <param name="name">Issue priority visible name.</param>
		/// <param name="color">Issue priority color defined by the administrator.</param>
		/// <param name="order">Issue priority order - defined in the administration.</param>
		public BimTrackIssuePriority(int id, string name, Color color, int order)
		{
			// Nothing is validated here. Order is stored as given, so several priorities may share
			// the same order or use negative values. Sorting by Order is left to callers.
			Id = id;
			Name = name;
			Color = color;
			Order = order;
		}
	}
}
