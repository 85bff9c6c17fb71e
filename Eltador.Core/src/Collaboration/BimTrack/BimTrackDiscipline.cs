using System.Windows.Media;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Represents a discipline of a BIMTrack project that issues are assigned to.
	/// </summary>
	public class BimTrackDiscipline
	{
		/// <summary>
		/// Discipline unique identifier.
		/// </summary>
		public int Id { get; }

		/// <summary>
		/// Discipline visible name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Discipline color defined by the administrator.
		/// </summary>
		public Color Color { get; }

		public BimTrackDiscipline(int id, string name, Color color)
		{
			Id = id;
			Name = name;
			Color = color;
		}
	}
}
