using System;
using System.Threading.Tasks;

namespace Eltador.Collaboration
{
	/// <summary>
	/// Describes an object that can load or store collaboration issue data embedded into the ICD of a document.
	/// </summary>
	public interface IEmbeddedCollaborationIssuesProvider : ICollaborationIssuesProvider, IEmbeddedDataProvider<EmbeddedIssuesData>
	{
		/// <summary>
		/// Saves all the supplied issues as embedded resource data into the ICD.
		/// </summary>
		Task SaveAllIssuesAsync(EmbeddedIssuesData data);

		/// <summary>
		/// Saves the given resource into the embedded resource storage.
		/// </summary>
		Task SaveResourceAsync(CollaborationResourceData data, out Guid guid);
	}
}
