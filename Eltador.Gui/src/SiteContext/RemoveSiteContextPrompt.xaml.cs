using System.Windows;
using System.Windows.Input;

namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// Asks whether the site context is to be removed; DialogResult true means Delete.
	/// </summary>
	public partial class RemoveSiteContextPrompt
	{
		public RemoveSiteContextPrompt()
		{
			InitializeComponent();
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Escape closes the dialog as a Cancel would.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				DialogResult = false;
			}
		}
	}
}
