namespace Eltador.Gui.Grouping
{
	/// <summary>
	/// An entry of a grouped list (views, scenes or presets by document): the object it stands for
	/// and whether it is selected.
	/// </summary>
	public abstract class GroupViewItem : ObservableObject
	{
		private bool _isSelected;

		/// <summary>
		/// The view model or document the entry stands for.
		/// </summary>
		public object Value { get; set; }

		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}
	}
}
