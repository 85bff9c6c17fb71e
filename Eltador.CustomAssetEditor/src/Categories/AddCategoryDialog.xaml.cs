using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Eltador.Gui;

namespace Eltador.CustomAssetEditor.Categories
{
	/// <summary>
	/// Edits the name of the category in its DataContext; confirming is refused for an empty name or one that
	/// another category already has.
	/// </summary>
	public partial class AddCategoryDialog : DialogWindow
	{
		private HashSet<string> _categoryNames = new HashSet<string>();

		public AddCategoryDialog()
		{
			InitializeComponent();
		}

		public object ConfirmButtonContent
		{
			get => ConfirmButton.Content;
			set => ConfirmButton.Content = value;
		}

		/// <summary>
		/// The names the edited category must not take.
		/// </summary>
		public void InitializeCategoryNames(IEnumerable<string> categoryNames)
		{
			_categoryNames = new HashSet<string>(categoryNames, StringComparer.CurrentCultureIgnoreCase);
		}

		private void Confirm_Click(object sender, RoutedEventArgs e)
		{
			var name = ((Category)DataContext).Name;
			if (string.IsNullOrWhiteSpace(name) || _categoryNames.Contains(name.Trim()))
			{
				ErrorText.Text = string.IsNullOrWhiteSpace(name) ? "Enter a name." : "A category with this name exists.";
				ErrorText.Visibility = Visibility.Visible;
				return;
			}

			DialogResult = true;
		}
	}
}
