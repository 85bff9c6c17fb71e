using Eltador.Cad.Bim;
using System.Threading.Tasks;

namespace Eltador.Bim
{
	/// <summary>
	/// Provides access to BIM element data.
	/// </summary>
	public interface IBimDataProvider
	{
		/// <summary>
		/// Indicates whether the current host application supports BIM mode.
		/// </summary>
		bool HostAppSupportsBim { get; }

		/// <summary>
		/// Gets the BIM information for the element with the given id.
		/// </summary>
		Task<Eltador.Cad.Bim.BimInfo[]> GetByIdAsync(BimElementId id);

		/// <summary>
		/// Returns an array of the BIM elements of the active view; HostAppSupportsBim tells
		/// whether the host supports BIM mode at all.
		/// </summary>
		Task<BimElement[]> GetBimElementsOfActiveViewAsync();
	}
}
