/*
 * Code-behind for an issue view that mirrors the issue's IsRestricted flag in a pair of radio
 * buttons and focuses the title text once loaded.
 */
using Eltador.Collaboration.BimTrack;
using Eltador.Core.Gui;
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Collaboration
{
    /// <summary>
    /// Interaction logic for CollaborationIssueBimTrackView.xaml
    /// </summary>
    public partial class CollaborationIssueBimTrackView : CollaborationUserControl
    {
        /// <summary>
        /// Throws if DataContext is not a CollaborationIssueViewModel holding a BimTrackIssue.
        /// </summary>
        public BimTrackIssue Issue => (BimTrackIssue)((CollaborationIssueViewModel)DataContext).Issue;

        public CollaborationIssueBimTrackView()
        {
            InitializeComponent();
            Loaded += (_, __) => SetFocusElement(TitleText);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Checking a button raises its Checked handler, which writes the same value back to
            // the issue.
            if (ReferenceEquals(e.Property, FrameworkElement.DataContextProperty) && e.NewValue != null)
            {
                (Issue.IsRestricted ? RadioButtonRestricted : RadioButtonUnrestricted).IsChecked = true;
            }
        }

        private void VisibilityRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Issue.IsRestricted = sender == RadioButtonRestricted;
            e.Handled = true;
        }
    }
}
