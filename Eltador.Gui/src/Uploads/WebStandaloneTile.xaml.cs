/*
 * A WPF tile for a package whose DataContext is a UserIdentifiedPackageDetails: clicking the name
 * link opens its ViewLink through the injected process provider, and the copy action puts that
 * link on the clipboard. While Control or Shift is held the name link stops taking hit tests, and
 * the modifier state is re-read on mouse movement, mouse down and key events of whichever window
 * currently hosts the tile. The tile also defines an inheritable RequiresMigration flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Core.Gui.ClickTracking;
using Eltador.Execution;
using Eltador.Gui.Bootstrapping;
using Eltador.WebStandalone.Dto;
using Unity;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace Eltador.Gui.Uploads
{
    public partial class WebStandaloneTile : UserControl
    {
        public bool RequiresMigration
        {
            get { return (bool) GetValue(RequiresMigrationProperty); }
            set { SetValue(RequiresMigrationProperty, value); }
        }

        /// <summary>
        /// Registered as attached with Inherits, so a value set on an ancestor flows down to
        /// descendant elements; the default is false.
        /// </summary>
        private static readonly DependencyProperty RequiresMigrationProperty =
            DependencyProperty.RegisterAttached("RequiresMigration", typeof(bool), typeof(WebStandaloneTile),
                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetRequiresMigration(UIElement element)
        {
            return (bool) element.GetValue(RequiresMigrationProperty);
        }

        public static void SetRequiresMigration(UIElement element, bool value)
        {
            element.SetValue(RequiresMigrationProperty, value);
        }

        /// <summary>
        /// Set only through SetupDependencies; OpenStandalone_Click dereferences it, so it must be
        /// injected before the name link is clicked.
        /// </summary>
        private IProcessProvider _processProvider;
        
        [InjectionMethod]
        public void SetupDependencies(IProcessProvider processProvider)
        {
            _processProvider = processProvider;
        }

        public WebStandaloneTile()
        {
            DependencyInjector.InjectDependencies(this);
            InitializeComponent();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Detaching from the window that held the old parent keeps a moved or removed tile
            // from reacting to, and being referenced by, that window's key events.
            if (oldParent != null)
            {
                Window myParentWindow = Window.GetWindow(oldParent);
                if (myParentWindow != null)
                {
                    // This reverses the following call
                    myParentWindow.PreviewKeyDown -= PreviewWindowKey;
                    myParentWindow.PreviewKeyUp -= PreviewWindowKey;
                }
            }

            base.OnVisualParentChanged(oldParent);

            // Null while the tile is not inside a window, in which case no key handlers are
            // attached.
            Window myNewParentWindow = Window.GetWindow(this);
            if (myNewParentWindow != null)
            {
                // https://stackoverflow.com/a/34077417
                // Above is wrong, because it doesn't detect when the TilePanel container scrolls!
                // https://stackoverflow.com/a/35435599
                // Above did not work either

                myNewParentWindow.PreviewKeyDown += PreviewWindowKey;
                // Handling key up as well restores the link as soon as the modifier is released,
                // without waiting for the next mouse move.
                myNewParentWindow.PreviewKeyUp += PreviewWindowKey;
            }

            // Asks WPF to re-evaluate CanExecute for commands, since the tile's position in the
            // tree has changed.
            CommandManager.InvalidateRequerySuggested();
        }


        /// <summary>
        /// Shared by both key directions; the event data is ignored and Keyboard.Modifiers is read
        /// directly instead.
        /// </summary>
        private void PreviewWindowKey(object sender, KeyEventArgs e)
        {
            UpdateNameLinkHitTestVisible();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            UpdateNameLinkHitTestVisible();
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            UpdateNameLinkHitTestVisible();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Eltador.Core.Gui.ClickTracking.ClickTracking.ReportClick(this, e);
        }

        /// <summary>
        /// Example: with only Alt held the masked value is 0 and the link stays clickable; with
        /// Control and Alt held it is nonzero and the link is disabled.
        /// </summary>
        private void UpdateNameLinkHitTestVisible()
        {
            // We need to block the name link if the user presses shift or control. It is the only way to make \
            // the tile draggable by pressing control or shift.
            // IsMouseOver on the tile itself was not working well
            OpenStandalone.IsHitTestVisible = (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0;
            InvalidateVisual();
        }

        private void OpenStandalone_Click(object sender, MouseButtonEventArgs e)
        {
            // DataContext is cast directly, so any other data type throws InvalidCastException
            // here.
            _processProvider.Start(((UserIdentifiedPackageDetails) DataContext).ViewLink);
            Eltador.Core.Gui.ClickTracking.ClickTracking.ReportClick(this, e);
        }

        private void CopyLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Clipboard.SetText(((UserIdentifiedPackageDetails) DataContext).ViewLink);
        }
    }
}
