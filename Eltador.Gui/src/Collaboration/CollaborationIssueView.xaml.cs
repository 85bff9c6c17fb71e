/*
 * Code-behind for the issue editing view: it registers attached properties that elements inside
 * the view set and read, and declares the routed commands its controls can raise. It also returns
 * to the first tab whenever the data context is replaced. The view model is reached by casting the
 * data context, so a CollaborationIssueViewModel has to be bound to the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Collaboration;

namespace Eltador.Gui.Collaboration
{
    /// <summary>
    /// The view for editing or creating a <see cref="ICollaborationIssue"/>.
    /// </summary>
    public partial class CollaborationIssueView
    {
        /// <summary>
        /// Registered with Inherits and a default of true, so setting IsEditable on one element
        /// passes the value down to every descendant that does not set its own.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.RegisterAttached("IsEditable", typeof(bool), typeof(CollaborationIssueView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Its accessors accept only a GroupBox, although the property is registered as an attached
        /// property for any DependencyObject.
        /// </summary>
        public static readonly DependencyProperty ValidationBindingProperty =
            DependencyProperty.RegisterAttached("ValidationBinding", typeof(object), typeof(CollaborationIssueView));

        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.RegisterAttached("PlaceholderText", typeof(string), typeof(CollaborationIssueView));

        /// <summary>
        /// Stored as a Thickness, so an element with no value set reads a Thickness of zero on
        /// every side.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextMarginProperty =
            DependencyProperty.RegisterAttached("PlaceholderTextMargin", typeof(Thickness), typeof(CollaborationIssueView));

        public static RoutedCommand UpdateCameraPositionCommand { get; } = new RoutedCommand("UpdateCameraPosition", typeof(CollaborationIssueView));
        public static RoutedCommand SetIssuePositionCommand { get; } = new RoutedCommand("SetIssuePosition", typeof(CollaborationIssueView));
        public static RoutedCommand ArchiveIssueCommand { get; } = new RoutedCommand("Archive", typeof(CollaborationPanel));
        public static RoutedCommand RestoreIssueCommand { get; } = new RoutedCommand("Restore", typeof(CollaborationPanel));

        public static bool GetIsEditable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEditableProperty);
        }

        public static void SetIsEditable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEditableProperty, value);
        }

        public static object GetValidationBinding(GroupBox obj)
        {
            return obj.GetValue(ValidationBindingProperty);
        }

        public static void SetValidationBinding(GroupBox obj, object value)
        {
            obj.SetValue(ValidationBindingProperty, value);
        }

        public static string GetPlaceholderText(DependencyObject obj)
        {
            return (string)obj.GetValue(PlaceholderTextProperty);
        }

        public static void SetPlaceholderText(DependencyObject obj, string value)
        {
            obj.SetValue(PlaceholderTextProperty, value);
        }

        public static Thickness GetPlaceholderTextMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PlaceholderTextMarginProperty);
        }

        public static void SetPlaceholderTextMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PlaceholderTextMarginProperty, value);
        }

        public CollaborationIssueView()
        {
            InitializeComponent();
            // When a new data context arrives, the tab control goes back to its first tab instead
            // of keeping the tab chosen under the previous one.
            DataContextChanged += (a, b) => this.TabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// A plain cast: a null data context yields null, and a data context of any other type
        /// throws InvalidCastException.
        /// </summary>
        public CollaborationIssueViewModel ViewModel => (CollaborationIssueViewModel)this.DataContext;
    }
}
