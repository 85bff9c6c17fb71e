/*
 * Keeps the plugin's ribbon controls in step with the current rendering state, the suggested best
 * view, and Revit document and view events. CreateLogic wires the control, camera, active-document
 * and tools panels: each subscribes handlers and then refreshes once, so the ribbon is consistent
 * before any event fires. Most handlers queue their refresh on the dispatcher captured at
 * construction, while a few Revit-raised events refresh directly on the raising thread. The
 * control panel always shows exactly one of the start, pause and resume buttons, and most
 * refreshes end by asking WPF to requery command availability.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Revit.Plugin.Views;
using GlmSharp;
using View = Autodesk.Revit.DB.View;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RibbonLogic</c> encapsulates UI logic for ribbon controls.
/// </summary>
public partial class RibbonLogic
{
   /// <summary>
   /// Source of the active UI document and ViewActivated events, and through its Application of
   /// DocumentChanged and DocumentClosed.
   /// </summary>
   private readonly UIApplication _application;

   /// <summary>
   /// Consulted only to decide whether the pre-2020 active-view tracking is wired up.
   /// </summary>
   private readonly IRevitVersionInformation _versionInformation;

   private readonly RibbonUi _ribbonUi;

   private readonly RevitViews _views;

   /// <summary>
   /// Supplies the RenderingState that drives every panel; its CurrentStateChanged event gets one
   /// handler per panel, four in all.
   /// </summary>
   private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;

   /// <summary>
   /// Supplies the view offered for starting when nothing is running; its View may be null or no
   /// longer valid.
   /// </summary>
   private readonly RevitBestViewSuggestion _bestViewSuggestion;

   private readonly Dispatcher _dispatcher;

   private readonly ILogger _logger;

   public RibbonLogic(
      UIApplication application,
      IRevitVersionInformation versionInformation,
      RibbonUi ribbonUi,
      RevitViews views,
      CurrentRenderingStateProvider currentRenderingStateProvider,
      RevitBestViewSuggestion bestViewSuggestion,
      ILogger logger )
   {
      _application = application;
      _versionInformation = versionInformation;
      _ribbonUi = ribbonUi;
      _views = views;
      _currentRenderingStateProvider = currentRenderingStateProvider;
      _bestViewSuggestion = bestViewSuggestion;
      _logger = logger;

      // Captures the dispatcher of the constructing thread, so queued refreshes run on the thread
      // that built this object.
      _dispatcher = Dispatcher.CurrentDispatcher;
   }

   /// <summary>
   /// Subscribes every handler and refreshes each panel once; calling it again would add a second
   /// set of handlers.
   /// </summary>
   public void CreateLogic()
   {
      CreateControlPanelLogic();
      CreateCameraPanelLogic();
      CreateActiveDocumentLogic();
      CreateToolsPanelLogic();
   }

   private void CreateControlPanelLogic()
   {
      // These three sources queue the refresh rather than running it, so it runs on the captured
      // dispatcher thread after the raising handler returns.
      _currentRenderingStateProvider.CurrentStateChanged += ( _, _ ) =>
                                                            {
                                                               _dispatcher.InvokeAsync( UpdateControlPanel );
                                                            };

      _bestViewSuggestion.ViewChanged += ( _, _ ) => { _dispatcher.InvokeAsync( UpdateControlPanel ); };

      _application.Application.DocumentClosed += ( _, _ ) => { _dispatcher.InvokeAsync( UpdateControlPanel ); };

      // View removal refreshes at once on the raising thread, without queuing.
      _views.ViewRemoving += ( _, _ ) => { UpdateControlPanel(); };

      UpdateControlPanel();
   }

   private void CreateCameraPanelLogic()
   {
      _currentRenderingStateProvider.CurrentStateChanged += ( _, _ ) =>
                                                            {
                                                               // Invoke, unlike the InvokeAsync used by the other
                                                               // panels, blocks the thread raising the state change
                                                               // until the toggles are updated.
                                                               _dispatcher.Invoke( UpdateCameraPanel );
                                                            };

      UpdateCameraPanel();
   }

   /// <summary>
   /// Returns the screen rectangle of the logical parent of the element under the mouse, or of that
   /// element itself when the parent is not a UIElement; null when the mouse is not over a
   /// FrameworkElement.
   /// </summary>
   private WindowPositionOnVirtualScreen GetSourceBounds()
   {
      if( Mouse.DirectlyOver is not FrameworkElement source )
      {
         return null;
      }

      UIElement root = LogicalTreeHelper.GetParent( source ) as UIElement ?? source;

      // PointToScreen yields device pixels, so under display scaling the size differs from
      // RenderSize: a 50 by 20 element at 150% scaling gives Width 75 and Height 30.
      var topLeftBound = root.PointToScreen( new Point( 0, 0 ) );
      var bottomRightBound = root.PointToScreen( new Point( root.RenderSize.Width, root.RenderSize.Height ) );

      return new WindowPositionOnVirtualScreen
             {
                Left = topLeftBound.X,
                Top = topLeftBound.Y,
                Width = bottomRightBound.X - topLeftBound.X,
                Height = bottomRightBound.Y - topLeftBound.Y,
             };
   }

   private void CreateActiveDocumentLogic()
   {
      // The view list is rebuilt, queued on the dispatcher, each time the drop-down opens.
      _ribbonUi.ViewComboBox.DropDownOpened += ( _, _ ) => { _dispatcher.InvokeAsync( UpdateViewComboBoxList ); };

      // Shared by the local functions and handlers below; on Revit 2020 and later nothing assigns
      // it, so it stays false.
      var activeViewDisablesApiInteraction = false;
      // Before Revit 2020 some active views block external commands, so the flag follows each
      // successful view activation and the combo box is refreshed.
      if( _versionInformation.RevitVersion < RevitVersion.REVIT2020 )
      {
         _application.ViewActivated += ( _, args ) =>
                                       {
                                          if( args.Status == RevitAPIEventStatus.Succeeded )
                                          {
                                             activeViewDisablesApiInteraction
                                                = ViewUtils.IsViewDisablingExternalCommandsInOldRevitVersions(
                                                   args.CurrentActiveView );

                                             UpdateActiveDocumentComboBox(
                                                _currentRenderingStateProvider.CurrentState );
                                          }
                                       };
         // Seeds the flag from the view already active; with no active UI document the flag stays
         // false.
         View currentView = _application.ActiveUIDocument?.ActiveView;
         if( currentView is not null )
         {
            activeViewDisablesApiInteraction
               = ViewUtils.IsViewDisablingExternalCommandsInOldRevitVersions( currentView );
         }
      }

      // Document changes refresh directly on the raising thread, reading CurrentState rather than
      // event data.
      _application.Application.DocumentChanged
         += ( _, _ ) => { UpdateActiveDocumentComboBox( _currentRenderingStateProvider.CurrentState ); };

      // Only a successful close refreshes; a close with any other status leaves the label
      // unchanged.
      _application.Application.DocumentClosed += ( _, args ) =>
                                                 {
                                                    if( args.Status != RevitAPIEventStatus.Succeeded )
                                                    {
                                                       return;
                                                    }

                                                    UpdateActiveDocumentComboBox(
                                                       _currentRenderingStateProvider.CurrentState );
                                                 };

      // A new suggestion matters only when nothing is running, because a running rendering shows
      // its reported view instead.
      _bestViewSuggestion.ViewChanged += ( _, _ ) =>
                                         {
                                            RenderingState state = _currentRenderingStateProvider.CurrentState;
                                            if( !state.IsRunning )
                                            {
                                               UpdateActiveDocumentComboBox( state );
                                            }
                                         };

      // Here the event argument is the new RenderingState and is passed on directly.
      _currentRenderingStateProvider.CurrentStateChanged += ( _, args )
                                                            => _dispatcher.InvokeAsync( () =>
                                                                                        {
                                                                                           UpdateActiveDocumentComboBox( args );
                                                                                        } );

      UpdateActiveDocumentComboBox( _currentRenderingStateProvider.CurrentState );

      // Writes the document label, its tooltip and the view box text for the given state, then
      // sets the combo box enabled flag.
      void UpdateActiveDocumentComboBox( RenderingState renderingState )
      {
         string documentName;
         string viewName;

         if( renderingState.IsRunning )
         {
            // Both views are cast to RevitView; a view of any other type throws
            // InvalidCastException.
            var reportedView = (RevitView)renderingState.ReportedView;
            var renderedView = (RevitView)renderingState.RenderedView;

            string reportedDocumentName = reportedView.Document.Name;
            string reportedViewName = reportedView.Name;

            // A closed document wins; otherwise, when the reported view is gone but a different
            // rendered view still exists, the view name is wrapped in the deleted-view text.
            if( reportedView.Document.IsClosed )
            {
               documentName = string.Format( Eltador.Localization.Revit.Views_ClosedView_Name, reportedDocumentName );
               viewName = reportedViewName;
            }
            else if( reportedView != renderedView
                     && !reportedView.IsValid()
                     && renderedView.IsValid() )
            {
               documentName = reportedDocumentName;
               viewName = string.Format( Eltador.Localization.Revit.Views_DeletedView_Name, reportedView.Name );
            }
            else
            {
               documentName = reportedDocumentName;
               viewName = reportedViewName;
            }
         }
         else
         {
            var bestViewName = _bestViewSuggestion.View;
            // With no valid suggestion the ribbon shows placeholders and a disabled combo box,
            // returning before the shared formatting below.
            if( bestViewName is null
                || !bestViewName.IsValid() )
            {
               _ribbonUi.DocumentLabel.ItemText = Eltador.Localization.Revit.Ribbon_ActiveDoc_NoViewSelected_Name;
               _ribbonUi.DocumentLabel.ToolTip = null;
               _ribbonUi.BoxMember.ItemText = "---";

               UpdateViewComboBoxEnabledState( false );

               return;
            }

            documentName = bestViewName.View3D.Document.Title;
            viewName = bestViewName.Name;
         }

         // The label is cut to 30 characters: a 45-character label becomes its first 27 characters
         // plus three dots, while the tooltip keeps the full text.
         var sanitizedDocumentName = RevitUtils.SanitizeElementName( documentName );

         var labelDocumentString
            = string.Format( Eltador.Localization.Revit.Ribbon_ActiveDoc_Views_Body, sanitizedDocumentName ) ?? "";

         _ribbonUi.DocumentLabel.ItemText = RibbonTextFormatter.TrimRibbonText( labelDocumentString );
         _ribbonUi.DocumentLabel.ToolTip = labelDocumentString;

         // View names only have '%' replaced by '_' and are not trimmed.
         _ribbonUi.BoxMember.ItemText = RibbonTextFormatter.CleanUpRibbonText( viewName );

         UpdateViewComboBoxEnabledState( ShouldActiveDocumentComboBoxBeEnabled( renderingState ) );
      }

      // While rendering, the combo box is disabled when live updates are neither enforced nor
      // possible, or while capturing; in any state the pre-2020 flag can disable it too.
      bool ShouldActiveDocumentComboBoxBeEnabled( RenderingState renderingState )
      {
         if( renderingState.IsRunning )
         {
            if( !renderingState.AreLiveUpdatesEnforced && !renderingState.AreLiveUpdatesPossible )
            {
               return false;
            }

            if( renderingState.CaptureState.IsCapturing )
            {
               return false;
            }
         }

         if( activeViewDisablesApiInteraction )
         {
            return false;
         }

         return true;
      }

      void UpdateViewComboBoxEnabledState( bool isEnabled )
      {
         // Skips unchanged states, so command requery only follows a real switch.
         if( _ribbonUi.ViewComboBox.Enabled == isEnabled )
         {
            return;
         }

         _ribbonUi.ViewComboBox.Enabled = isEnabled;

         // Makes WPF raise RequerySuggested so command availability is re-evaluated.
         CommandManager.InvalidateRequerySuggested();
      }
   }

   private void CreateToolsPanelLogic()
   {
      _currentRenderingStateProvider.CurrentStateChanged += ( _, _ ) =>
                                                            {
                                                               _dispatcher.InvokeAsync( UpdateToolsPanel );
                                                            };
      UpdateToolsPanel();
   }

   /// <summary>
   /// Picks one of start, pause and resume, sets its tooltip and enabled state, and hides the other
   /// two; the checks run in order, so a closed document or deleted view outranks the live-update
   /// flags.
   /// </summary>
   private void UpdateControlPanel()
   {
      var renderingState = _currentRenderingStateProvider.CurrentState;
      var bestViewName = _bestViewSuggestion.View;

      if( renderingState.IsRunning )
      {
         var reportedView = (RevitView)renderingState.ReportedView;
         var renderedView = (RevitView)renderingState.RenderedView;
         // An invalid rendered view counts as a closed document only when it is also the reported
         // view; when the two differ, the next branch reports a deleted view.
         if( ( reportedView == renderedView && !renderedView.IsValid() )
             || renderedView.Document.IsClosed )
         {
            _ribbonUi.ResumeButton.ToolTip = Eltador.Localization.Revit.Ribbon_LiveUpdates_DocumentClosed_HelpText;
            _ribbonUi.ResumeButton.Enabled = false;
            UpdateButtonForControlStates( _ribbonUi.ResumeButton );
         }
         else if( reportedView != renderedView
                  && !renderedView.IsValid() )
         {
            _ribbonUi.ResumeButton.ToolTip = Eltador.Localization.Revit.Ribbon_LiveUpdates_ViewDeleted_HelpText;
            _ribbonUi.ResumeButton.Enabled = false;
            UpdateButtonForControlStates( _ribbonUi.ResumeButton );
         }
         else if( renderingState.AreLiveUpdatesEnforced )
         {
            _ribbonUi.PauseButton.ToolTip = Eltador.Localization.Commands.LiveUpdates_On_AssetPlacement;
            _ribbonUi.PauseButton.Enabled = false;
            UpdateButtonForControlStates( _ribbonUi.PauseButton );
         }
         else if( renderingState.AreLiveUpdatesRequested )
         {
            _ribbonUi.PauseButton.ToolTip = Eltador.Localization.Revit.LiveUpdates_Pause_HelpText;
            _ribbonUi.PauseButton.Enabled = renderingState.AreLiveUpdatesPossible;
            UpdateButtonForControlStates( _ribbonUi.PauseButton );
         }
         else
         {
            _ribbonUi.ResumeButton.ToolTip = Eltador.Localization.Revit.LiveUpdates_Resume_HelpText;
            _ribbonUi.ResumeButton.Enabled = renderingState.AreLiveUpdatesPossible;
            UpdateButtonForControlStates( _ribbonUi.ResumeButton );
         }
      }
      else
      {
         // When nothing runs, start is enabled only with a valid suggested view, whose document
         // title and view name fill the tooltip.
         if( bestViewName is null
             || !bestViewName.IsValid() )
         {
            _ribbonUi.StartButton.ToolTip = Eltador.Localization.Revit.Ribbon_ActiveDoc_NoViewSelected_Name;
            _ribbonUi.StartButton.Enabled = false;
            UpdateButtonForControlStates( _ribbonUi.StartButton );
         }
         else
         {
            _ribbonUi.StartButton.ToolTip
               = string.Format( Eltador.Localization.Revit.Ribbon_Control_Start_HelpText,
                                bestViewName.View3D.Document.Title,
                                bestViewName.Name );
            _ribbonUi.StartButton.Enabled = true;
            UpdateButtonForControlStates( _ribbonUi.StartButton );
         }
      }

      CommandManager.InvalidateRequerySuggested();
   }

   /// <summary>
   /// Shows only the given button; passing a button other than these three hides all of them.
   /// </summary>
   private void UpdateButtonForControlStates( PushButton pushButton )
   {
      _ribbonUi.StartButton.Visible = pushButton == _ribbonUi.StartButton;
      _ribbonUi.PauseButton.Visible = pushButton == _ribbonUi.PauseButton;
      _ribbonUi.ResumeButton.Visible = pushButton == _ribbonUi.ResumeButton;
   }

   private void UpdateCameraPanel()
   {
      var renderingState = _currentRenderingStateProvider.CurrentState;

      // The toggles mirror the state's camera sync and live camera flags.
      _ribbonUi.CameraSyncToggle.SetIsChecked( renderingState.IsCameraSyncEnabled );
      _ribbonUi.LiveCameraToggle.SetIsChecked( renderingState.IsLiveCameraEnabled );

      CommandManager.InvalidateRequerySuggested();
   }

   private void UpdateToolsPanel()
   {
      var renderingState = _currentRenderingStateProvider.CurrentState;

      // Screenshots are enabled only while rendering runs and the capture state allows capturing.
      _ribbonUi.ScreenshotButton.Enabled = renderingState.IsRunning
                                           && renderingState.CaptureState.CapturingAllowed;

      CommandManager.InvalidateRequerySuggested();
   }
}
