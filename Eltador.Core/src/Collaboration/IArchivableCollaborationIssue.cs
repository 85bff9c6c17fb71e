namespace Eltador.Collaboration
{
	/// <summary>
	/// Defines a collaboration issue that can be archived.
	/// </summary>
	public interface IArchivableCollaborationIssue : ICollaborationIssue
	{
		/// <summary>
		/// Gets a value indicating whether the issue is archived.
		/// </summary>
		bool IsArchived { get; }
	}
}
