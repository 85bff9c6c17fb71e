using System.Windows;
using Eltador.Gui;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Eltador.CustomAssetEditor
{
	/// <summary>
	/// Interaction logic for ExportDialog.xaml
	/// </summary>
	public partial class ExportDialog : DialogWindow
	{
		#region Properties
		/// <summary>
		/// Directory to which to export.
		/// </summary>
		public string ExportDirectory
		{
			get => ExportDirSelect.Filepath;
			set => ExportDirSelect.Filepath = value;
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public ExportDialog()
		{
			InitializeComponent();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Selection of the Export directory.
		/// </summary>
		private void SelectExportDir(object sender, RoutedEventArgs e)
		{
			// The dialog is disposed after use; the chosen path is copied out before that.
			using (var selectDialog = new CommonOpenFileDialog())
			{
				selectDialog.EnsurePathExists = true;
				selectDialog.EnsureFileExists = true;
				selectDialog.AllowNonFileSystemItems = false;
				// Folder picker mode, so FileName below holds the selected directory, not a file.
				selectDialog.IsFolderPicker = true;
				// Opens at the current value, so the previous export folder is reused as a
				// starting point.
				selectDialog.InitialDirectory = ExportDirSelect.Filepath;

				if (selectDialog.ShowDialog(this) == CommonFileDialogResult.Ok)
				{
					ExportDirSelect.Filepath = selectDialog.FileName;
				}
			}
			// Marks the event handled so it does not bubble further after the picker closes.
			e.Handled = true;
		}

		/// <summary>
		/// Export confirm button handler.
		/// </summary>
		private void Export_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the dialog and makes ShowDialog return true;
			// ExportDirectory is then read by the caller.
			DialogResult = true;
		}
		#endregion
	}
}
