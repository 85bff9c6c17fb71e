/*
 * Code-behind for a WPF view that lists panoramas filtered by its Project property and lets the
 * user upload them to the cloud, delete them locally, remove them from the cloud or replace them,
 * all through routed commands. The constructor injects services through SetupDependencies, which
 * makes the view model the DataContext, before RefreshAsync loads the panoramas. The command
 * handlers take either one PanoramaViewModel or a collection of them (a multi-selection) as their
 * parameter. Long operations cover the view with a ModalOperation overlay that finally blocks
 * clear, and failures are logged rather than rethrown.
 */
using Eltador.Core.Gui;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Unity;
using Eltador.Localization;
using RoutedCommand = System.Windows.Input.RoutedCommand;

namespace Eltador.Gui.Uploads
{
  using Panorama = Eltador.Localization.Panorama;
  public partial class PanoramaManagement
  {
    /// <summary>
    /// Each command is registered with PanoramaTile as its owner type; the handlers below treat its
    /// parameter as either a single PanoramaViewModel or a collection of them.
    /// </summary>
    public static RoutedCommand DeletePanoramaCommand { get; } = new RoutedCommand("DeletePanorama", typeof(PanoramaTile));
    public static RoutedCommand RemovePanoramaFromCloudCommand { get; } = new RoutedCommand("RemovePanoramaFromCloud", typeof(PanoramaTile));
    public static RoutedCommand UploadPanoramaToCloudCommand { get; } = new RoutedCommand("UploadPanoramaToCloud", typeof(PanoramaTile));
    public static RoutedCommand DeleteMultipleLocalPanoramasCommand { get; } = new RoutedCommand("DeleteMultipleLocalPanoramas", typeof(PanoramaTile));
    public static RoutedCommand RemoveMultiplePanoramasFromCloudCommand { get; } = new RoutedCommand("RemoveMultiplePanoramasFromCloud", typeof(PanoramaTile));

    /// <summary>
    /// Only this class holds the key, so only the private setter of IsLoading can change the value;
    /// other code can read or bind IsLoadingProperty but not set it.
    /// </summary>
    private static readonly DependencyPropertyKey IsLoadingPropertyKey =
      DependencyProperty.RegisterReadOnly("IsLoading", typeof(bool), typeof(PanoramaManagement), new PropertyMetadata(false));

    public static readonly DependencyProperty IsLoadingProperty = IsLoadingPropertyKey.DependencyProperty;

    public PanoramaManagement()
    {
      // Injection must come first because RefreshAsync reads ViewModel and _logger; RefreshAsync
      // is not awaited, so loading continues after the constructor returns and its errors are
      // caught inside it.
      DependencyInjector.InjectDependencies(this);
      RefreshAsync();
      InitializeComponent();

      // The templates are looked up after InitializeComponent so resources declared in the XAML
      // can be found; FindResource throws if a key is absent.
      _uploadModalOperationTemplate = (DataTemplate)FindResource("PanoramaUploadModalOperationTemplate");
      _deletionModalOperationTemplate = (DataTemplate)FindResource("PanoramaDeletionModalOperationTemplate");
    }

    private readonly DataTemplate _uploadModalOperationTemplate;
    private readonly DataTemplate _deletionModalOperationTemplate;
    private UploadMigrationDialogs _uploadMigrationDialogs;
    private Func<IProgressInfo> _progressInfoFactory;
    private ILogger _logger;

    public bool IsLoading
    {
      get => (bool)GetValue(IsLoadingProperty);
      private set => SetValue(IsLoadingPropertyKey, value);
    }

    public static readonly DependencyProperty ProjectProperty =
      DependencyProperty.Register("Project",
                                  typeof(string),
                                  typeof(PanoramaManagement),
                                  new PropertyMetadata(null, OnProjectChanged));

    /// <summary>
    /// Refreshing the collection view behind PanoramasList re-runs Filter_Panoramas on every item;
    /// the cast requires ItemsSource to be a CollectionView.
    /// </summary>
    private static void OnProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PanoramaManagement panoramaManagement = (PanoramaManagement)d;
      ((CollectionView)panoramaManagement.PanoramasList.ItemsSource).Refresh();
    }

    public string Project
    {
      get => (string)GetValue(ProjectProperty);
      set => SetValue(ProjectProperty, value);
    }

    public PanoramaManagementViewModel ViewModel { get; private set; }

    /// <summary>
    /// Unity calls this method with resolved services; setting DataContext here makes the view
    /// model the binding source for the XAML.
    /// </summary>
    [InjectionMethod]
    public void SetupDependencies(PanoramaManagementViewModel viewModel,
                                  UploadMigrationDialogs uploadMigrationDialogs,
                                  Func<IProgressInfo> progressInfoFactory,
                                  ILogger logger)
    {
      DataContext = ViewModel = viewModel;
      _uploadMigrationDialogs = uploadMigrationDialogs;
      _progressInfoFactory = progressInfoFactory;
      _logger = logger;
    }

    /// <summary>
    /// An item stays visible only when its Project equals this control's Project, so while Project
    /// is null only panoramas with a null Project pass.
    /// </summary>
    private void Filter_Panoramas(object sender, FilterEventArgs e)
    {
      PanoramaViewModel panorama = (PanoramaViewModel)e.Item;
      e.Accepted = panorama.Project == Project;
    }

    private async Task RefreshAsync()
    {
      try
      {
        // The indeterminate bar and IsLoading cover the load; the finally block resets both
        // whether the load succeeds or fails, and the catch keeps the un-awaited task from
        // carrying an exception.
        ModalOperation.SetModalOperation(this, new ModalOperation(Miscellaneous.Generic_Loading_Name, new ProgressBar { IsIndeterminate = true }));
        IsLoading = true;
        await ViewModel.RefreshAsync();
      }
      catch (Exception ex)
      {
        _logger.LogException(ex, "Could not load panoramas");
      }
      finally
      {
        ModalOperation.ClearModalOperation(this);
        IsLoading = false;
      }
    }

    #region Upload local panorama to cloud

    private void CanExecuteIf_NotUploadedYet(object sender, CanExecuteRoutedEventArgs e)
    {
      // Enabled for one panorama not yet in the cloud, or for a collection holding at least one; a
      // selection of three with two already uploaded still enables it, and any other parameter
      // type disables it.
      e.CanExecute = e.Parameter is PanoramaViewModel panorama && !panorama.IsInCloud ||
                     e.Parameter is IEnumerable collection && collection.OfType<PanoramaViewModel>()
                                                        .Any(p => !p.IsInCloud);
    }

    private async void UploadToCloud_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Nothing is uploaded unless the login prompt returns true; the owner window is passed as a
      // delegate.
      if (!_uploadMigrationDialogs.ShowPromptToLoginDialog(() => Window.GetWindow(this)))
      {
        return;
      }

      // Like the can-execute check, a collection parameter uploads each of its panoramas that is
      // not yet in the cloud.
      PanoramaViewModel[] panoramas = e.Parameter is IEnumerable collection
        ? collection.OfType<PanoramaViewModel>().Where(p => !p.IsInCloud).ToArray()
        : new[] { (PanoramaViewModel)e.Parameter };

      // One template instance serves every upload: its DataContext is switched to each panorama in
      // turn so the overlay shows the current one. Uploads run one after another, and the first
      // failure is logged and ends the loop.
      FrameworkElement content = _uploadModalOperationTemplate.LoadContent() as FrameworkElement;
      ModalOperation.SetModalOperation(this, new ModalOperation(Panorama.Uploading_Progress_Title, content));
      try
      {
        foreach (PanoramaViewModel panorama in panoramas)
        {
          content.DataContext = panorama;
          await panorama?.UploadAsync();
        }
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
      }
      finally
      {
        ModalOperation.ClearModalOperation(this);
      }
    }

    #endregion Upload local panorama to cloud

    #region Delete local panorama

    private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // A parameter that is neither a panorama nor a collection throws; Cast makes a collection
      // containing any non-PanoramaViewModel element throw as well.
      switch (e.Parameter)
      {
        case PanoramaViewModel p:
          DeletePanoramas(p);
          return;
        case IEnumerable collection:
          PanoramaViewModel[] panoramas = collection.Cast<PanoramaViewModel>().ToArray();
          DeletePanoramas(panoramas);
          return;
        default:
          throw new ArgumentException("Unrecognised command parameter.");
      }
    }

    /// <summary>
    /// An empty array returns before any dialog appears; only panoramas not in the cloud are
    /// counted and deleted, so a selection of four with one in the cloud asks about three and uses
    /// the plural text.
    /// </summary>
    private void DeletePanoramas(params PanoramaViewModel[] panoramas)
    {
      if (!panoramas.Any())
      {
        return;
      }

      PanoramaViewModel[] localPanoramas = panoramas.Where(p => !p.IsInCloud).ToArray();

      ConfirmationDialog dialog = new ConfirmationDialog
      {
        Title = localPanoramas.Length == 1 ? Panorama.LocalDelete_Confirm_Single_Title : Panorama.LocalDelete_Confirm_Title,
        Content = localPanoramas.Length == 1 ? Panorama.DeletePanorama_Confirmation_Body : string.Format(Panorama.DeleteMultiplePanoramas_Body, localPanoramas.Count()),
        ConfirmButtonContent = Miscellaneous.Generic_Delete_Button,
        Owner = Window.GetWindow(this),
        WindowStartupLocation = WindowStartupLocation.CenterOwner
      };
      // ShowDialog yields false or null when the dialog is closed without confirming; only an
      // explicit true continues.
      bool? result = dialog.ShowDialog();
      if (result != true)
      {
        return;
      }

      IProgressInfo progressInfo = _progressInfoFactory();
      int progressCount = 0;

      // Deletion runs synchronously, reporting progress after each panorama, e.g. 1 of 3, 2 of 3,
      // 3 of 3; a failure is logged and skips the rest, while Complete and clearing the overlay
      // still run.
      StartModalOperation(localPanoramas, progressInfo, Panorama.deleting_Progress_Title);
      try
      {
        foreach (PanoramaViewModel panorama in localPanoramas)
        {
          panorama.DeletePanorama();
          progressCount++;
          progressInfo.SetProgress(progressCount, localPanoramas.Count(), Panorama.deleting_Progress_Title);
        }
      }
      catch (Exception e)
      {
        _logger.LogException(e);
      }
      finally
      {
        progressInfo.Complete();
        ModalOperation.ClearModalOperation(this);
      }
    }

    /// <summary>
    /// Exactly one panorama gets an indeterminate bar; any other count, including zero, gets the
    /// deletion template bound to progressInfo, reset to 0 of N before it is shown. Cloud removal
    /// reuses this method with its own title.
    /// </summary>
    private void StartModalOperation(PanoramaViewModel[] panoramas, IProgressInfo progressInfo, string title)
    {
      if (panoramas.Length == 1)
      {
        ProgressBar content = new ProgressBar { IsIndeterminate = true };
        ModalOperation.SetModalOperation(this, new ModalOperation(title, content));
      }
      else
      {
        FrameworkElement content = _deletionModalOperationTemplate.LoadContent() as FrameworkElement;
        content.DataContext = progressInfo;
        progressInfo.SetProgress(0, panoramas.Count(), title);
        ModalOperation.SetModalOperation(this, new ModalOperation(title, content));
      }
    }

    #region Remove panorama from cloud

    private void RemoveFromCloud_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Same shape as the upload check, but uses CanRemoveFromCloud, so at least one removable
      // panorama in a collection enables the command.
      e.CanExecute = e.Parameter is PanoramaViewModel panorama && panorama.CanRemoveFromCloud() ||
                     e.Parameter is IEnumerable collection && collection.OfType<PanoramaViewModel>()
                                                        .Any(p => p.CanRemoveFromCloud());
    }

    private async void RemoveFromCloud_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Each branch awaits the removal so this async void handler finishes only when the whole
      // operation has; an unrecognised parameter throws from here.
      switch (e.Parameter)
      {
        case PanoramaViewModel p:
          await RemovePanoramasFromCloudAsync(p);
          break;

        case IEnumerable collection:
          PanoramaViewModel[] panoramas = collection.Cast<PanoramaViewModel>().ToArray();
          await RemovePanoramasFromCloudAsync(panoramas);
          break;

        default:
          throw new ArgumentException("Unrecognised command parameter.");
      }
    }

    private async Task RemovePanoramasFromCloudAsync(params PanoramaViewModel[] panoramas)
    {
      if (!panoramas.Any())
      {
        return;
      }

      // Only panoramas whose CanRemoveFromCloud returns true are confirmed and removed; the title
      // is the same for one or many, and only the body text changes with the count.
      PanoramaViewModel[] cloudPanoramas = panoramas.Where(p => p.CanRemoveFromCloud()).ToArray();

      ConfirmationDialog dialog = new ConfirmationDialog
      {
        Title = Panorama.RemoveFromCloud_Title,
        Content = cloudPanoramas.Length == 1 ? Panorama.RemoveFromCloud_Body : string.Format(Panorama.RemoveMultiplePanoramasFromCloud_Body, cloudPanoramas.Count()),
        ConfirmButtonContent = Miscellaneous.Generic_Remove_Button,
        Owner = Window.GetWindow(this),
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
      };
      bool? result = dialog.ShowDialog();
      if (result != true)
      {
        return;
      }

      IProgressInfo progressInfo = _progressInfoFactory();
      int startingCount = 0;

      StartModalOperation(cloudPanoramas, progressInfo, Panorama.Removing_Progress_Title);
      try
      {
        foreach (PanoramaViewModel panorama in cloudPanoramas)
        {
          // Removals are awaited one at a time with progress after each; the first failure is
          // logged, shown in a message box and stops the remaining removals.
          await panorama.RemoveFromCloudAsync();
          startingCount++;
          progressInfo.SetProgress(startingCount, cloudPanoramas.Count(), Panorama.Removing_Progress_Title);
        }
      }
      catch (Exception e)
      {
        _logger.LogException(e);
        MessageBox.Show(Window.GetWindow(this), Panorama.CloudDelete_Error_Generic_Body, Panorama.CloudDelete_Error_Title);
      }
      finally
      {
        progressInfo.Complete();
        ModalOperation.ClearModalOperation(this);
      }
    }

    #endregion Remove panorama from cloud

    #endregion Delete local panorama

    /// <summary>
    /// Headers are rebuilt on every opening from the current parameter. Single requires exactly one
    /// item per command, and the delete item's CommandParameter must be an IList. With five items,
    /// three not in the cloud and two removable, the headers read with 3 and 2.
    /// </summary>
    private void ContextMenu_Opened(object sender, RoutedEventArgs e)
    {
      ContextMenu contextMenu = (ContextMenu)sender;
      MenuItem deleteLocalButton = contextMenu.Items.OfType<MenuItem>().Single(mi => mi.Command == DeletePanoramaCommand);
      MenuItem removeFromCloudButton = contextMenu.Items.OfType<MenuItem>().Single(mi => mi.Command == RemovePanoramaFromCloudCommand);
      IList items = (IList)deleteLocalButton.CommandParameter;
      IEnumerable<PanoramaViewModel> localPanoramas = items.OfType<PanoramaViewModel>().Where(p => !p.IsInCloud),
                                     cloudPanoramas = items.OfType<PanoramaViewModel>().Where(p => p.CanRemoveFromCloud());

      deleteLocalButton.Header = string.Format(Panorama.DeletePanoramasLocally_Header, localPanoramas.Count());
      removeFromCloudButton.Header = string.Format(Panorama.RemovePanoramasFromCloud_Header, cloudPanoramas.Count());
    }

    #region Uploading

    private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      PanoramasList.SelectAll();
      // Marking it handled stops the command from routing further.
      e.Handled = true;
    }

    private void Replace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Replace needs a logged-in user, a single panorama not in the cloud, and at least one
      // panorama already in the cloud to replace; a collection parameter disables it.
      e.CanExecute = ViewModel.IsUserLoggedIn && e.Parameter is PanoramaViewModel p && !p.IsInCloud && ViewModel.Panoramas.Any(p1 => p1.IsInCloud);
    }

    private void Replace_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The replace window opens modally, centred on this view's window, and its result is not
      // read.
      PanoramaReplaceWindow replaceWindow = new PanoramaReplaceWindow((PanoramaViewModel)e.Parameter, ViewModel)
      {
        Owner = Window.GetWindow(this),
        WindowStartupLocation = WindowStartupLocation.CenterOwner
      };
      replaceWindow.ShowDialog();
    }

    #endregion Uploading
  }
}
