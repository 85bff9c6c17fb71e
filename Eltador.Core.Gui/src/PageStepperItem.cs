/*
 * A page indicator that PageStepper creates for one page index. Selecting it by click, Space or by
 * setting IsSelected writes its Index into the owner's SelectedPage, while the owner sets
 * IsSelected on indicators in turn. Only a change to true is forwarded; deselection comes from the
 * owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Core.Gui
{
    public class PageStepperItem : Control
    {
        public PageStepper Owner { get; }
        public int Index { get; }

        /// <summary>
        /// Shares the identity of ListBoxItem.IsSelectedProperty instead of registering a new
        /// property, and adds a change callback for this type.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            ListBoxItem.IsSelectedProperty.AddOwner(typeof(PageStepperItem), new FrameworkPropertyMetadata(OnIsSelectedChanged));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageStepperItem pageStepper = (PageStepperItem)d;
            if (!((bool)e.NewValue) || pageStepper.Owner == null)
            {
                return;
            }
            // This makes the owner clear the old indicator and set this one's flag again; because
            // the flag is already true, that second set does not run this callback again.
            pageStepper.Owner.SelectedPage = pageStepper.Index;
        }

        /// <summary>
        /// Internal, so only code in this assembly, such as PageStepper.UpdatePages, creates
        /// indicators, each with a fixed owner and index.
        /// </summary>
        internal PageStepperItem(PageStepper owner, int index)
        {
            Owner = owner;
            Index = index;
        }

        static PageStepperItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PageStepperItem), new FrameworkPropertyMetadata(typeof(PageStepperItem)));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // If the base class or an earlier handler already handled the click, the selection is
            // left alone.
            if (!e.Handled)
            {
                IsSelected = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Space && !e.Handled)
            {
                IsSelected = true;
            }
        }
    }
}
