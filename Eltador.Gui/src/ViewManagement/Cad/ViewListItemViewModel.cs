using Eltador.Cad.Views;

namespace Eltador.Gui.ViewManagement.Cad
{
	/// <summary>
	/// One host view in the view list: its name and its document's name.
	/// </summary>
	public class ViewListItemViewModel : ObservableObject
	{
		public ViewListItemViewModel(ICadView view)
		{
			View = view;
		}

		public ICadView View { get; }

		public string Name => View.Name;

		public string ProjectName => View.Document.Name;

		/// <summary>
		/// The view changed in the host (renamed, for one): everything shown is read again.
		/// </summary>
		public void OnChanged()
		{
			RaisePropertyChanged(string.Empty);
		}
	}
}
