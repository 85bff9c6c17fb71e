using System.ComponentModel;

namespace Eltador.Collaboration
{
	/// <summary>
	/// Defines a collaboration issue that can be serialized and deserialized from/into the embedded data storage.
	/// </summary>
	public interface IEmbeddedCollaborationIssue : ICollaborationIssue, INotifyPropertyChanged, INotifyDataErrorInfo, IViewport
	{
		/// <summary>
		/// Gets a unique identifier for the collaboration issue.
		/// </summary>
		new int Id { get; }
	}
}
