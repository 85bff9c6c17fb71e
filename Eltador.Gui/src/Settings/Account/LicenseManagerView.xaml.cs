/*
 * Code-behind for the license management panel: it moves the LicenseDetailTabs selector between
 * the loading, single-license, multi-license selector, selected-license and server-error pages,
 * and sends activate, deactivate, add and remove requests to the LicenseViewModel that belongs to
 * the element that raised them. The inherited License attached property says which license a page
 * shows, and LicenseDetails_Click puts the clicked license onto SelectedLicenseDetails. Tab
 * changes are made inside UpdateLicensesTabs, which raises _updatingLicenseTabs so that toggle
 * events caused by binding refreshes are ignored. License operations run through
 * LicenseOperationAsync, which shows a modal progress overlay and turns exceptions into dialogs.
 */
using Eltador.Core.Gui;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.Licensing;
using Eltador.Gui.Renderer.Help;
using Eltador.Gui.Settings.General;
using Eltador.Gui.WindowManagement;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.Localization;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Unity;

using Task = System.Threading.Tasks.Task;


namespace Eltador.Gui.Settings.Account
{
	using Licensing = Eltador.Localization.Licensing;

	public partial class LicenseManager : UserControl
	{
		public static RoutedCommand AddLicenseCommand { get; } = new RoutedCommand("AddLicense", typeof(LicenseManager));
		public static RoutedCommand RemoveLicenseCommand { get; } = new RoutedCommand("RemoveLicense", typeof(LicenseManager));

		/// <summary>
		/// Because of the Inherits option, a value set on a page reaches every element below it.
		/// LicenseBinding's RelativeSource.Self lookups depend on this, and so does GetLicense on
		/// the selected tab.
		/// </summary>
		public static readonly DependencyProperty LicenseProperty = DependencyProperty.RegisterAttached("License", typeof(LicenseViewModel), typeof(LicenseManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static string DateFormat => CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;

		public static LicenseViewModel GetLicense(DependencyObject obj) => (LicenseViewModel) obj.GetValue(LicenseProperty);
		public static void SetLicense(DependencyObject obj, LicenseViewModel value) => obj.SetValue(LicenseProperty, value);

		private LicenseInputWindowFactory _licenseInputWindowFactory;
		private GeneralSettingsWindowFactory _generalSettingsWindowFactory;
		private IHyperlinkContentFactory _hyperlinkContentFactory;
		/// <summary>
		/// This is true only while the synchronous part of an UpdateLicensesTabs action runs. The
		/// toggle handlers return early while it is set.
		/// </summary>
		private bool _updatingLicenseTabs = false;

		public AccountSettingsViewModel ViewModel => (AccountSettingsViewModel) this.DataContext;
		
		[InjectionMethod]
		public void SetupDependencies(LicenseInputWindowFactory licenseInputWindowFactory,
			GeneralSettingsWindowFactory generalSettingsWindowFactory, IHyperlinkContentFactory hyperlinkContentFactory)
		{
			_licenseInputWindowFactory = licenseInputWindowFactory;
			_generalSettingsWindowFactory = generalSettingsWindowFactory;
			_hyperlinkContentFactory = hyperlinkContentFactory;
		}

		public LicenseManager()
		{
			// Dependencies are injected before InitializeComponent, so the factory fields are
			// already set up before the XAML is built.
			DependencyInjector.InjectDependencies(this);

			this.InitializeComponent();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == FrameworkElement.DataContextProperty && this.ViewModel != null)
			{
				// This is a weak subscription filtered to Licenses, so the view model does not
				// keep this control alive. It is added each time a non-null view model becomes the
				// DataContext.
				PropertyChangedEventManager.AddHandler(this.ViewModel, this.OnLicensesChanged, nameof(AccountSettingsViewModel.Licenses));
			}
		}

		private void OnLicensesChanged(object sender, PropertyChangedEventArgs e)
		{
			this.UpdateLicensesTabs(this.SetInitialLicenseDetailsTab); // Binding (IsChecked) needs to update first

			CommandManager.InvalidateRequerySuggested();
		}

		private void SetInitialLicenseDetailsTab()
		{
			// If the user is currently rendering with a client-side license, but another license has a server error, he needs to be notified.
			var hasServerError = this.ViewModel.Licenses.Any(l => l.LicenseInfo.LicenseStatus.Error == LicenseError.ServiceIsUnavailable);
			if (hasServerError)
			{
				// Here ?? binds tighter than ?:, so a null ClientLicense counts as false and the
				// server error page is shown.
				this.LicenseDetailTabs.SelectedItem = this.ViewModel.ClientLicense?.IsClientSide ?? false ? this.SingleLicenseDetails : this.ServerErrorDisplay;
			}
			else
			{
				// For example, three licenses open the selector, while one or zero licenses open
				// the single-license page.
				this.LicenseDetailTabs.SelectedItem = this.ViewModel.Licenses.Length > 1 ? this.MultiLicenseSelector : this.SingleLicenseDetails;
			}
		}

		private void CopyMachineFingerprint_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(this.ViewModel.MachineFingerprint);
		}

		private void LicenseDetails_Click(object sender, RoutedEventArgs e)
		{
			this.UpdateLicensesTabs(() =>
			{
				var element = (FrameworkContentElement) sender;
				// The sender is a content element whose DataContext is a license item. Setting
				// that license on SelectedLicenseDetails lets its bindings pick up the license
				// through inheritance.
				SetLicense(this.SelectedLicenseDetails, (LicenseViewModel) element.DataContext);
				this.LicenseDetailTabs.SelectedItem = this.SelectedLicenseDetails;
				// This makes Add and Remove re-check their CanExecute for the new page.
				CommandManager.InvalidateRequerySuggested();
			});
		}

		private void SelectedLicense_Back_Click(object sender, RoutedEventArgs e)
		{
			this.License_BrowseBack();
		}

		private void License_BrowseBack()
		{
			this.UpdateLicensesTabs(() =>
			{
				this.LicenseDetailTabs.SelectedItem = this.MultiLicenseSelector;
			});
			CommandManager.InvalidateRequerySuggested();
		}

		private void License_Activated(object sender, RoutedEventArgs e)
		{
			// When the activation state is changed programatically the checked binding will trigger this as well, though negated
			if (this._updatingLicenseTabs || ((FrameworkElement) sender).IsVisible == false)
			{
				return;
			}

			this.LicenseOperationAsync(sender, Licensing.Licensing_Activate_Button, async l =>
			{
				try
				{
					await l.ActivateAsync();
				}
				catch (LicenseErrorException ex)
				{
					string errorMessage;

					// NoSeatLeft gets a message with a help-center link, and any other
					// LicenseErrorException gets the generic body. Other exception types reach the
					// handler in LicenseOperationAsync.
					if (ex.Error == LicenseError.NoSeatLeft)
					{
						errorMessage = this._hyperlinkContentFactory.Generate(Licensing.ActivateLicenseError_NoSeatLeft_Body,
							Miscellaneous.HelpCenter_Text,
							ExternalLinks.LicensingSettingsHelpCenter);
					}
					else
					{
						errorMessage = Licensing.Licensing_Activate_Error_Body;
					}

					SharedDialogs.ShowDialog(Window.GetWindow(this), Licensing.Licensing_Activate_Button, errorMessage, w => SharedDialogs.GetOkButton(w));
				}
				finally
				{
					// The click has already flipped the toggle. Pulling IsChecked back from the
					// view model makes it show the real state, whether the operation worked or
					// failed.
					UpdateIsCheckedState(sender);
				}
			});
		}

		private void License_Deactivated(object sender, RoutedEventArgs e)
		{
			//see License_Activated()
			if (this._updatingLicenseTabs || ((FrameworkElement) sender).IsVisible == false)
			{
				return;
			}

			this.LicenseOperationAsync(sender, Licensing.Licensing_Deactivate_Button, async l =>
			{
				try
				{
					await l.DeactivateAsync();
				}
				finally
				{
					UpdateIsCheckedState(sender);
				}
			});
		}

		private static void UpdateIsCheckedState(object sender)
		{
			var toggleButton = (FrameworkElement) sender;
			// If the toggle has no IsChecked binding, nothing happens.
			toggleButton.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateTarget();
		}

		private void AddLicense_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Adding is blocked while a single selected license or the server error page is shown.
			e.CanExecute = this.LicenseDetailTabs.SelectedItem != this.SelectedLicenseDetails && this.LicenseDetailTabs.SelectedItem != this.ServerErrorDisplay;
			e.Handled = true;
		}

		private async void AddLicense_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialogResult = this._licenseInputWindowFactory.ShowDialog(Window.GetWindow(this));

			// ShowDialog returns bool?, so a false or null result leaves the list alone.
			if (dialogResult == true)
			{
				this.UpdateLicensesTabs(() => this.LicenseDetailTabs.SelectedItem = this.LoadingLicenses); // Binding (IsChecked) needs to update first
				await this.ViewModel.UpdateLicensesAsync();
				this.UpdateLicensesTabs(this.SetInitialLicenseDetailsTab);
			}
		}

		private void RemoveLicense_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var isSingleLicense = this.LicenseDetailTabs.SelectedItem == this.SingleLicenseDetails || this.LicenseDetailTabs.SelectedItem == this.SelectedLicenseDetails;
			// The license comes from the page's inherited attached property. If it is null, the
			// command stays disabled.
			e.CanExecute = isSingleLicense && GetLicense((DependencyObject) this.LicenseDetailTabs.SelectedItem)?.CanRemove == true;
			e.Handled = true;
		}

		private void RemoveLicense_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialogResult = SharedDialogs.ShowDialog(Window.GetWindow(this), Licensing.Licensing_Remove_Title, Licensing.Licensing_Remove_Body, w => SharedDialogs.GetOkCancelButtons(w, Licensing.Licensing_Remove_Title));

			// Only Ok goes on; Cancel or closing the dialog leaves everything unchanged.
			if (dialogResult != TaskDialogResult.Ok)
			{
				return;
			}

			// The selected page carries the license to remove. After removal the list is reloaded
			// before the view returns to the selector.
			this.LicenseOperationAsync(this.LicenseDetailTabs.SelectedItem, Licensing.Licensing_Remove_Title, async l =>
			{
				await l.RemoveAsync();
				await this.ViewModel.UpdateLicensesAsync();
				License_BrowseBack();
			});
		}

		/// <summary>Executes an operation on the view model represented by <paramref name="dataContextSource"/> and handles exceptions from the operation.</summary>
		private async Task LicenseOperationAsync(object dataContextSource, string title, Func<LicenseViewModel, Task> operation)
		{
			var license = GetLicense((DependencyObject) dataContextSource);
			var window = Window.GetWindow(this);
			// The overlay is set before the operation is awaited and cleared in finally. Every
			// exception is caught here, so none escapes to the async callers.
			ModalOperation.SetModalOperation(window, new ModalOperation(title, new ProgressBar { IsIndeterminate = true }));

			try
			{
				await operation(license);
			}
			catch (Exception ex)
			{
				// A friendly message set by LicenseViewModel, for example on a failed deactivation
				// or removal, is shown in place of the raw exception text.
				SharedDialogs.ShowDialog(window, title, ex.GetUserFriendlyMessage() ?? ex.Message, w => SharedDialogs.GetOkButton(w));
			}
			finally
			{
				ModalOperation.ClearModalOperation(window);
			}
		}

		/// <summary>Executes the <paramref name="action"/> while allowing the panel transition controls to update.</summary>
		private void UpdateLicensesTabs(Action action)
		{
			this._updatingLicenseTabs = true;
			try
			{
				action();
			}
			finally
			{
				// The flag is reset even when the action throws, so the toggle handlers do not
				// stay blocked.
				this._updatingLicenseTabs = false;
			}
		}

		private void NetworkSettings_Click(object sender, RoutedEventArgs e)
		{
			this._generalSettingsWindowFactory.ShowNetworkSettings();
		}
	}
}
