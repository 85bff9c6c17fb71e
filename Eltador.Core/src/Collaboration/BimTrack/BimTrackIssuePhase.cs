using System.Windows.Media;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Reperesents issue phases of a BIMTrack issue.
	/// </summary>
	public class BimTrackIssuePhase
	{
		/// <summary>
		/// Issue phase unique identifier.
		/// </summary>
		public int Id { get; }

		/// <summary>
		/// Issue phase visible name.
		/// </summary>
		public virtual string Name { get; }

		/// <summary>
		/// Issue phase color defined by the administrator.
		/// </summary>
		public Color Color { get; }

		/// <summary>
		/// Creates a BimTrack issue phase.
		/// </summary>
		/// <param name="id">Issue phase unique identifier.</param>
		/// <param name="name">Issue phase visible name.</param>
		/// <param name="color">Issue phase color defined by the administrator.</param>
		public BimTrackIssuePhase(int id, string name, Color color)
		{
			// Values are stored as given, with no checks, so a null or empty name is kept. Color
			// is a WPF struct, so the phase holds its own copy.
			Id = id;
			Name = name;
			Color = color;
		}
	}
}
