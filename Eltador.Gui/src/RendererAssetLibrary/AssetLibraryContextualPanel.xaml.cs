/*
 * Code-behind for a contextual panel that shows the controls for the renderer's active asset
 * interaction tool and lets the user save or discard pending placement changes. The controller and
 * command object arrive through Unity injection. Controller property changes are re-raised as this
 * panel's visibility properties and trigger a command requery. Numeric input boxes switch between
 * the display binding they were given and an unformatted edit binding: focus enters edit mode,
 * while Return, focus loss or window deactivation commit the value and restore the original
 * binding.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Core.Gui;
using Eltador.Gui.Renderer;
using Eltador.Gui.ValidationRule;
using Eltador.Localization;
using Eltador.RendererAssetLibrary;
using Unity;

namespace Eltador.Gui.RendererAssetLibrary
{
    /// <summary>
    /// Interaction logic for AssetLibraryContextualPanel.xaml
    /// </summary>
    public partial class AssetLibraryContextualPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared routed command for the discard action, owned by this panel type.
        /// </summary>
        public static RoutedCommand DiscardCommand { get; } = new RoutedCommand("Discard", typeof(AssetLibraryContextualPanel));

        /// <summary>
        /// Attached slot on each numeric text box holding the binding it had before edit mode, so
        /// ActivateDisplayMode can reattach it.
        /// </summary>
        private static readonly DependencyProperty OriginalBindingProperty = DependencyProperty.RegisterAttached(
            "OriginalBindingProperty", 
            typeof(Binding), 
            typeof(AssetLibraryContextualPanel), 
            new PropertyMetadata(null));

        /// <summary>
        /// Null DataContext gives null; any other non-matching DataContext type throws on the cast.
        /// </summary>
        private AssetLibraryPanelViewModel ViewModel => (AssetLibraryPanelViewModel) DataContext;
        private RendererAssetInteractionController _rendererAssetInteractionController;
        private AssetPlacementUiCommands _assetPlacementUiCommands;

        /// <summary>
        /// Most recently focused input box, used to commit its value when the window deactivates.
        /// </summary>
        private NumericInputTextBox _selectedTextBox = null;

        /// <summary>
        /// Before injection each of these properties is false, because the null-conditional
        /// comparison fails. The hint shows only while single placement is the active tool and no
        /// placement is in progress.
        /// </summary>
        public bool DisplaySingleAssetPlacementHint =>
            _rendererAssetInteractionController?.ActiveTool == AssetInteractionTool.SingleAssetPlacement
            && !_rendererAssetInteractionController.IsPlacingSingleAsset;

        public bool DisplayInputFieldsForTranslationTool =>
            _rendererAssetInteractionController?.ActiveTool == AssetInteractionTool.Translation;

        public bool DisplayInputFieldsForRotationTool =>
            _rendererAssetInteractionController?.ActiveTool == AssetInteractionTool.Rotation;

        public bool DisplayInputFieldsForScalingTool =>
            _rendererAssetInteractionController?.ActiveTool == AssetInteractionTool.Scale;

        public bool IsMultiPlacementControlPanelVisible =>
            _rendererAssetInteractionController?.ActiveTool == AssetInteractionTool.MultiAssetPlacement;

        /// <summary>
        /// Unity calls this after construction. The string.Empty property name subscribes to every
        /// controller property change, through a weak handler so the controller does not keep the
        /// panel alive. The final raise refreshes bindings that read false before injection.
        /// </summary>
        [InjectionMethod]
        public void SetupDependencies(
            RendererAssetInteractionController rendererAssetInteractionController,
            AssetPlacementUiCommands assetPlacementUiCommands)
        {
            _rendererAssetInteractionController = rendererAssetInteractionController;
            _assetPlacementUiCommands = assetPlacementUiCommands;

            PropertyChangedEventManager.AddHandler(
                _rendererAssetInteractionController,
                RendererAssetPlacement_PropertyChanged,
                string.Empty);

            RaisePropertyChangedEvents();
        }

        /// <summary>
        /// Every visibility property is derived from the controller, so all five are re-raised
        /// together rather than mapping individual controller properties.
        /// </summary>
        private void RaisePropertyChangedEvents()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplaySingleAssetPlacementHint)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMultiPlacementControlPanelVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayInputFieldsForTranslationTool)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayInputFieldsForRotationTool)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayInputFieldsForScalingTool)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AssetLibraryContextualPanel()
        {
            InitializeComponent();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // GetWindow returns null while the panel is not yet inside a window, so subscription
            // waits until a window is found; the weak manager keeps the window from holding the
            // panel alive.
            var owningWindow = Window.GetWindow(this);
            if (owningWindow != null)
            {
                WeakEventManager<Window, EventArgs>.AddHandler(owningWindow, nameof(owningWindow.Deactivated), Window_OnDeactivated);
            }
        }

        private void Window_OnDeactivated(object sender, EventArgs e)
        {
            // Switching to another window keeps logical focus in the box, so LostFocus does not
            // commit the value; this handler does instead.
            if (_selectedTextBox != null)
                ActivateDisplayMode(_selectedTextBox);
        }

        private void RendererAssetPlacement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChangedEvents();

            // Queued on the dispatcher so WPF re-queries CanExecute after the change, for example
            // when HasPendingChanges flips.
            Dispatcher.InvokeAsync(() => CommandManager.InvalidateRequerySuggested());
        }

        private void CanExecuteIf_HavePendingChanges(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled until both a DataContext and an injected controller exist; a null
            // controller counts as having no pending changes.
            e.CanExecute = ViewModel != null && (_rendererAssetInteractionController?.HasPendingChanges ?? false);
        }

        /// <summary>
        /// In an async void handler an exception would escape to the dispatcher, so any failure
        /// from SaveAsync is caught and shown as a message box instead.
        /// </summary>
        private async void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                await _assetPlacementUiCommands.SaveAsync();
            }
            catch (Exception)
            {
                RendererWindowHostMessageBox.Show(
                    Localization.Assets.Placement_ApplyingChangesFailed_Body,
                    Localization.Assets.Placement_Apply_Button,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK,
                    MessageBoxOptions.None);
            }
        }

        private void Discard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _assetPlacementUiCommands.Discard();
        }

        /// <summary>
        /// Scale resets to 100; the rotation reset below zeroes all three axes.
        /// </summary>
        private void ResetScale(object sender, RoutedEventArgs e)
        {
            ViewModel.AssetTransformationViewModel.ScaleValue = 100.0f;
        }

        private void ResetRotation(object sender, RoutedEventArgs e)
        {
            ViewModel.AssetTransformationViewModel.XRotationValue = 0.0f;
            ViewModel.AssetTransformationViewModel.YRotationValue = 0.0f;
            ViewModel.AssetTransformationViewModel.ZRotationValue = 0.0f;
        }

        private void InputFields_KeyDown(object sender, KeyEventArgs e)
        {
            var numericInputTextBox = (NumericInputTextBox)sender;

            // Only Return commits; other keys go on to the text box unchanged.
            if (e.Key == Key.Return)
                ActivateDisplayMode(numericInputTextBox);
        }

        private void InputFields_LostFocus(object sender, RoutedEventArgs e)
        {
            var numericInputTextBox = (NumericInputTextBox)sender;
            ActivateDisplayMode(numericInputTextBox);
        }

        private void InputFields_GotFocus(object sender, RoutedEventArgs e)
        {
            _selectedTextBox = (NumericInputTextBox)sender;
            ActivateEditMode(_selectedTextBox);
        }

        private void ActivateDisplayMode(NumericInputTextBox textbox)
        {
            // UpdateSource pushes the typed text to the model at once, skipping the edit binding's
            // 400 ms delay. It must run before the original binding replaces the edit binding, or
            // the pending value would be lost.
            var bindingExpression = BindingOperations.GetBindingExpression(textbox, TextBox.TextProperty);
            
            //Save value to model
            bindingExpression.UpdateSource();

            // Reattaching the original binding reads the model value back, so the box shows the
            // formatted source value rather than the raw typed text.
            var originalBinding = (Binding)textbox.GetValue(OriginalBindingProperty);
            textbox.SetBinding(TextBox.TextProperty, originalBinding);
        }

        private void ActivateEditMode(NumericInputTextBox textbox)
        {
            //Save relevant settings so we can restore it to original
            var bindingExpression = BindingOperations.GetBindingExpression(textbox, TextBox.TextProperty);
            // ParentBinding is the Binding object itself, stored so display mode can reattach it.
            textbox.SetValue(OriginalBindingProperty, bindingExpression.ParentBinding);
            // Captured before ClearBinding, which drops the bound value and would otherwise lose
            // the shown text.
            string currentValue = textbox.Text;

            // The edit binding has no StringFormat, so typed text is not reformatted while typing.
            // It is OneWayToSource, so model updates cannot overwrite what the user types.
            BindingOperations.ClearBinding(textbox, TextBox.TextProperty);

            //Create the new binding and copy some settings from the original one
            var numericBinding = new NumericBinding(bindingExpression.ParentBinding.Path.Path)
            {
                StringFormat = null,
                Mode = BindingMode.OneWayToSource
            };
            
            // The original rules are added after the NumericBinding's own not-empty rule, so the
            // edit binding checks both.
            foreach (System.Windows.Controls.ValidationRule validationRule in bindingExpression.ParentBinding.ValidationRules)
            {
                numericBinding.ValidationRules.Add(validationRule);
            }

            textbox.SetBinding(TextBox.TextProperty, numericBinding);
            // Restores the captured text; under OneWayToSource this also queues a delayed write of
            // that value to the model.
            textbox.Text = currentValue;
            // Selecting all lets the first keystroke replace the whole value.
            textbox.SelectAll();

            //There may be rules that require updating, just validate current value
            bindingExpression = BindingOperations.GetBindingExpression(textbox, TextBox.TextProperty);
            // Runs the rules against the restored text so an invalid value is flagged at once,
            // without writing to the source.
            bindingExpression.ValidateWithoutUpdate();
        }
    }

    /// <summary>
    /// Binding preset for numeric text boxes; both constructors apply the same defaults.
    /// </summary>
    public class NumericBinding : Binding
    {
        public NumericBinding()
        {
            InitProperties();
        }

        public NumericBinding(string path) : base(path)
        {
            InitProperties();
        }

        private void InitProperties()
        {
            // F1 displays one decimal place, e.g. 3.14159 shows as 3.1.
            StringFormat = "F1";
            // The source updates as the user types, but Delay holds each write until 400 ms after
            // the last change, so typing 1, 12, 123 quickly writes only 123.
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            ValidationRules.Add(new StringNotNullOrEmptyValidationRule());
            // Conversion failures such as non-numeric text become validation errors instead of
            // unhandled exceptions.
            ValidatesOnExceptions = true;
            Delay = 400;
        }
    }
}
