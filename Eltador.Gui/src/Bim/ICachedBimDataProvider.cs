using System.Collections.Generic;
using System.Threading.Tasks;
using Eltador.Bim;
using Eltador.Renderer;

namespace Eltador.Gui.Bim
{
	/// <summary>
	/// BIM data of the active view, cached, with the lookups between elements and rendered
	/// instances and a search filter over the element list.
	/// </summary>
	public interface ICachedBimDataProvider : IBimDataProvider
	{
		/// <summary>
		/// Drops every cache, so the next request reads the wrapped provider again.
		/// </summary>
		void Clear();

		/// <summary>
		/// The element a rendered instance belongs to, or null.
		/// </summary>
		Task<BimElement> GetByRenderInstanceIdAsync(RendererInstanceId id);

		/// <summary>
		/// The rendered instances of an element; empty for an unknown id.
		/// </summary>
		Task<IEnumerable<RendererInstanceId>> GetInstancesByElementIdAsync(BimElementId bimElementId);

		/// <summary>
		/// Filters the element list by name and category; null or empty restores the full list.
		/// </summary>
		Task ApplySearchQueryAsync(string query);
	}
}
