/*
 * Lets the user rename a preset in place by switching a tab control between a read-only name and
 * an edit box. BeginRenaming binds the box to the view model's Name with uniqueness and non-empty
 * rules, then shows and focuses it. Tab, Return or the confirm button commit through
 * ConcludeRenaming, which raises RenameCommand with the preset id and the trimmed text. Escape or
 * cancel hide the box and reset the view model.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Eltador.Core.Gui;
using Eltador.EltadorSettings;
using Eltador.Gui.ValidationRule;
using Eltador.Localization;

namespace Eltador.Gui.Settings.Presets {
	public partial class PresetRenamer {
		/// <summary>
		/// Yields null once the data context is disconnected, which is why the renaming methods
		/// check for null first.
		/// </summary>
		public PresetViewModel ViewModel => DataContext == BindingOperations.DisconnectedSource ? null : (PresetViewModel) DataContext;

		public static RoutedCommand RenameCommand { get; } = new RoutedCommand("Rename", typeof(PresetRenamer));

		public PresetRenamer() {
			InitializeComponent();
		}

		private void Rename_Click(object sender, RoutedEventArgs e) {
			BeginRenaming();
		}

		private void RenameBox_OnKeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.Tab:
				case Key.Return:
					ConcludeRenaming();
					// Marking the key handled keeps Tab from moving focus and Return from reaching
					// other handlers after the commit.
					e.Handled = true;
					return;
				case Key.Escape:
					AbortRenaming();
					e.Handled = true;
					return;
			}
		}

		public void BeginRenaming() {
			if (ViewModel == null)
				return;

			ViewModel.BeginRenaming();

			var nameBinding = new Binding(nameof(PresetViewModel.Name)) {
				Source = ViewModel,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
			nameBinding.ValidationRules.Add(new ItemUniqueValidationRule {
				AllItems = ViewModel.PanelViewModel.Presets,
				EqualityComparer = new PresetComparer(),
				NotUniqueMessage = VisualSettings.PresetSave_NameExists_Title,
			});
			nameBinding.ValidationRules.Add(new StringNotNullOrEmptyValidationRule {
				NullOrEmptyMessage = Miscellaneous.Generic_NoName_Error,
			});

			RenameBox.SetBinding(TextBox.TextProperty, nameBinding);

			Tabs.SelectedItem = RenameGrid;

			// Focus is queued at Input priority so that it runs after the tab switch has made
			// RenameBox visible.
			Dispatcher.InvokeAsync(() => RenameBox.Focus(), DispatcherPriority.Input);
		}

		private void ConcludeRenaming() {

			// While any validation rule fails, the editor stays open and nothing is sent.
			if (ViewModel == null || Validation.GetHasError(RenameBox))
				return;

			ViewModel.EndRenaming();

			// The trimmed text matches the trimmed names the comparer checks, so the name tested
			// for uniqueness is the one sent.
			RenameCommand.Execute(new PresetReference(ViewModel.Id, RenameBox.Text.Trim()), this);

			HideRenameBox();
		}

		private void AbortRenaming() {

			HideRenameBox();

			ViewModel?.Reset();
		}

		private void HideRenameBox() {
			Tabs.SelectedItem = NameBlock;
		}

		public class PresetComparer : IEqualityComparer {
			/// <summary>
			/// Argument order matters: x must be a view model and y a string. Example: a preset
			/// named "Bass " and input " bass" are equal, since both trim to "bass" when case is
			/// ignored.
			/// </summary>
			public bool Equals(object x, object y) {
				PresetViewModel viewModel = (PresetViewModel) x;
				string name = (string) y;

				return StringComparer.InvariantCultureIgnoreCase.Equals(viewModel.Name?.Trim(), name?.Trim());
			}

			public int GetHashCode(object obj)
			{
				// Uses the same trimmed, case-insensitive key as Equals, so a view model and a
				// string with the same name hash alike. A null name hashes to 0.
				string name = obj is PresetViewModel viewModel ? viewModel.Name : obj as string;
				return name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(name.Trim());
			}
		}

		private void ConfirmRename_OnClick(object sender, RoutedEventArgs e) {
			ConcludeRenaming();

			e.Handled = true;
		}

		private void CancelRename_OnClick(object sender, RoutedEventArgs e) {
			AbortRenaming();

			e.Handled = true;
		}

		private void MeatballMenuIcon_Click(object sender, MouseButtonEventArgs e) {
			PresetContextMenu.PlacementTarget = NameBlock;
			PresetContextMenu.IsOpen = true;
			ViewModel.PanelViewModel.SelectedPreset = ViewModel;
			e.Handled = true;
		}
	}
}
