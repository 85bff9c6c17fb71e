using System;
using System.ComponentModel;

namespace Eltador.EltadorViews
{
	/// <summary>
	/// Defines a service capable of storing a set of named views into the embedded transaction of an <see cref="Cad.Documents.ICadDocument"/> instance.
	/// </summary>
	public interface IEmbeddedEltadorViewsProvider : IEmbeddedDataProvider<EltadorViewData>, INotifyPropertyChanged
	{
		/// <summary>
		/// Attempts to retrieve the <see cref="EltadorViewData"/> with the specified name from the embedded data included in the provided SQLite store.
		/// </summary>
		bool TryGetViewData(string viewName, out EltadorViewData viewData);

		/// <summary>
		/// Gets or creates a new instance of <see cref="EmbeddedData{T}"/> for the given view.
		/// </summary>
		/// <param name="viewName">The name of the view to seek.</param>
		/// <returns>The identifier and the data of the view.</returns>
		ValueTuple<Guid, EmbeddedData<EltadorViewData>> GetOrCreateEmbeddedData(string viewName);
	}
}
