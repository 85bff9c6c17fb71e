/*
 * A ListBox that splits its items into pages of PageSize items and shows one PageStepperItem
 * indicator for each page. PageCount comes from the item count and PageSize, and SelectedPage is
 * coerced into 0..PageCount-1. A change of page moves the selected flag between the indicators in
 * PART_PageStepperPanel and scrolls the first item of the new page into view. UpdatePages
 * recomputes the count and adds or removes indicators. It runs when the template is applied, when
 * items change and when PageSize changes. Left and right routed commands, bound to Page Up and
 * Page Down, step through the pages.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Represents a selection control that displays items one page at a time.
    /// </summary>
    [TemplatePart(Name = "PART_ItemsPresenter", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_PageStepperPanel", Type = typeof(PageStepperPanel))]
    public class PageStepper : ListBox
    {
        /// <summary>
        /// Template parts; if either is missing, PageCount and SelectedPage are still maintained,
        /// but there are no indicators or content hover tracking.
        /// </summary>
        private UIElement PART_ItemsPresenter;
        private PageStepperPanel PART_PageStepperPanel;

        /// <summary>
        /// Key.Prior and Key.Next are the Page Up and Page Down keys.
        /// </summary>
        public static RoutedCommand NavigateLeftCommand { get; } =
            new RoutedCommand("NavigateLeft", typeof(PageStepper), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Prior) }));
        public static RoutedCommand NavigateRightCommand { get; } =
            new RoutedCommand("NavigateRight", typeof(PageStepper), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Next) }));

        /// <summary>
        /// Set by UpdatePages: true only when there is more than one page.
        /// </summary>
        private static readonly DependencyPropertyKey IsNavigationVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsNavigationVisible", typeof(bool), typeof(PageStepper),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsNavigationVisibleProperty =
            IsNavigationVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Returns a value indicating whether or not the navigation controls should be visible.
        /// </summary>
        public bool IsNavigationVisible
        {
            get { return (bool)GetValue(IsNavigationVisibleProperty); }
            private set { SetValue(IsNavigationVisiblePropertyKey, value); }
        }

        public static readonly DependencyProperty NavigationAlignmentProperty =
            DependencyProperty.Register("NavigationAlignment", typeof(HorizontalAlignment), typeof(PageStepper),
                new PropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// Gets or sets the horizontal alignment of the navigation controls.
        /// </summary>
        public HorizontalAlignment NavigationAlignment
        {
            get { return (HorizontalAlignment)GetValue(NavigationAlignmentProperty); }
            set { SetValue(NavigationAlignmentProperty, value); }
        }

        public static readonly DependencyProperty IsNavigationOnTopProperty =
            DependencyProperty.Register("IsNavigationOnTop", typeof(bool), typeof(PageStepper),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether or not the navigation controls should be on top (instead of at the bottom).
        /// </summary>
        public bool IsNavigationOnTop
        {
            get { return (bool)GetValue(IsNavigationOnTopProperty); }
            set { SetValue(IsNavigationOnTopProperty, value); }
        }

        /// <summary>
        /// Updated by OnContentMouseChanged from the items presenter's IsMouseOver.
        /// </summary>
        private static readonly DependencyPropertyKey IsMouseOverContentPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMouseOverContent", typeof(bool), typeof(PageStepper),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsMouseOverContentProperty =
            IsMouseOverContentPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets whether or not the mouse is currently over the content of this control.
        /// </summary>
        public bool IsMouseOverContent
        {
            get { return (bool)GetValue(IsMouseOverContentProperty); }
            private set { SetValue(IsMouseOverContentPropertyKey, value); }
        }

        /// <summary>
        /// Default 10 items per page. Example: 25 items → 3 pages.
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int), typeof(PageStepper),
                new PropertyMetadata(10, OnPageSizeChanged));

        /// <summary>
        /// Gets or sets the amount of items to display per page.
        /// </summary>
        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        /// <summary>
        /// A new page size recomputes the page count, re-coerces the selected page and resizes the
        /// indicator list.
        /// </summary>
        private static void OnPageSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PageStepper)d).UpdatePages();
        }

        private static readonly DependencyPropertyKey PageCountPropertyKey =
            DependencyProperty.RegisterReadOnly("PageCount", typeof(int), typeof(PageStepper),
            new PropertyMetadata(0));

        public static readonly DependencyProperty PageCountProperty =
            PageCountPropertyKey.DependencyProperty;

        /// <summary>
        /// Returns the amount of pages this instance can display based upon its items and <see cref="PageSizeProperty"/>.
        /// </summary>
        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            private set { SetValue(PageCountPropertyKey, value); }
        }

        /// <summary>
        /// WPF runs CoerceSelectedPage before OnSelectedPageChanged, so the changed callback only
        /// sees clamped values.
        /// </summary>
        public static readonly DependencyProperty SelectedPageProperty =
            DependencyProperty.Register("SelectedPage", typeof(int), typeof(PageStepper),
            new PropertyMetadata(0, OnSelectedPageChanged, CoerceSelectedPage));

        /// <summary>
        /// Gets or sets the index of the current page.
        /// </summary>
        public int SelectedPage
        {
            get { return (int)GetValue(SelectedPageProperty); }
            set { SetValue(SelectedPageProperty, value); }
        }

        /// <summary>
        /// Both indices are range-checked against the panel's children because UpdatePages coerces
        /// the page before adding or removing indicators, so the panel can briefly hold the old
        /// number of children.
        /// </summary>
        private static void OnSelectedPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageStepper pageStepper = (PageStepper)d;
            PageStepperPanel panel = pageStepper.PART_PageStepperPanel;
            if (panel != null)
            {
                int oldIndex = (int)e.OldValue;
                if (oldIndex > -1 && oldIndex < panel.Children.Count)
                {
                    ((PageStepperItem)panel.Children[oldIndex]).IsSelected = false;
                }
                int newIndex = (int)e.NewValue;
                if (newIndex > -1 && newIndex < panel.Children.Count)
                {
                    ((PageStepperItem)panel.Children[newIndex]).IsSelected = true;
                }
            }
            // Ensure that an item on the selected page is scrolled into view.
            if (pageStepper.Items.Count > 0)
            {
                // The first item of the selected page: PageSize 10 and page 2 → item index 20.
                object itemAtIndex = pageStepper.Items[pageStepper.PageSize * pageStepper.SelectedPage];
                pageStepper.ScrollIntoView(itemAtIndex);
            }
        }

        /// <summary>
        /// No pages gives page 0; otherwise the value is clamped. Example: PageCount 3 and a value
        /// of 5 → 2, and −1 → 0.
        /// </summary>
        private static object CoerceSelectedPage(DependencyObject d, object baseValue)
        {
            var pageStepper = (PageStepper)d;
            if (pageStepper.PageCount == 0)
            {
                return 0;
            }
            return Math.Min(Math.Max((int)baseValue, 0), pageStepper.PageCount - 1);
        }

        static PageStepper()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PageStepper), new FrameworkPropertyMetadata(typeof(PageStepper)));

            CommandManager.RegisterClassCommandBinding(typeof(PageStepper),
                new CommandBinding(NavigateLeftCommand, NavigateLeft_Executed, NavigateLeft_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageStepper),
                new CommandBinding(NavigateRightCommand, NavigateRight_Executed, NavigateRight_CanExecute));
        }

        /// <summary>
        /// Initializes template parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The panel is looked up again on each template application; UpdatePages at the end
            // fills it with indicators.
            base.OnApplyTemplate();
            PART_PageStepperPanel = GetTemplateChild("PART_PageStepperPanel") as PageStepperPanel;
            if (PART_ItemsPresenter != null)
            {
                // Unhooks the previous presenter before looking up the new one, so a re-templated
                // control leaves no handlers on the old element.
                PART_ItemsPresenter.MouseEnter -= OnContentMouseChanged;
                PART_ItemsPresenter.MouseLeave -= OnContentMouseChanged;
            }
            PART_ItemsPresenter = GetTemplateChild("PART_ItemsPresenter") as UIElement;
            if (PART_ItemsPresenter != null)
            {
                PART_ItemsPresenter.MouseEnter += OnContentMouseChanged;
                PART_ItemsPresenter.MouseLeave += OnContentMouseChanged;
            }
            UpdatePages();
        }

        private void OnContentMouseChanged(object sender, MouseEventArgs e)
        {
            // Enter and leave both read IsMouseOver instead of assuming the direction of the
            // change.
            IsMouseOverContent = PART_ItemsPresenter.IsMouseOver;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Base OnItemsChanged keeps the selection in step before the paging refresh runs.
            base.OnItemsChanged(e);
            UpdatePages();
        }

        private void UpdatePages()
        {
            // Rounds up, so a partial last page still counts. Example: 25 items / 10 = 2.5 → 3,
            // and 0 items → 0.
            int newCount = (int)Math.Ceiling((double)Items.Count / PageSize);
            PageCount = newCount;
            // PageCount has just changed, so the current page must be clamped again. Example: from
            // 3 pages down to 2 while on page 2 → page 1.
            CoerceValue(SelectedPageProperty);
            IsNavigationVisible = PageCount > 1;
            if (PART_PageStepperPanel != null)
            {
                // Indicators are always added or removed at the end, so each child's Index matches
                // its position; a new child starts selected only if it is the current page.
                int diff = newCount - PART_PageStepperPanel.Children.Count;
                while (diff > 0)
                {
                    int index = PART_PageStepperPanel.Children.Count;
                    PART_PageStepperPanel.Children.Add(new PageStepperItem(this, index)
                    {
                        IsSelected = index == SelectedPage
                    });
                    diff--;
                }
                while (diff < 0)
                {
                    PART_PageStepperPanel.Children.RemoveAt(PART_PageStepperPanel.Children.Count - 1);
                    diff++;
                }
            }
        }

        private static void NavigateLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled on the first page; the Executed handler decrements without a check of its
            // own.
            e.CanExecute = ((PageStepper)sender).SelectedPage > 0;
            e.Handled = true;
        }

        private static void NavigateLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((PageStepper)sender).SelectedPage--;
            e.Handled = true;
        }

        private static void NavigateRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            PageStepper pageStepper = (PageStepper)sender;
            // Example: PageCount 3 → enabled on pages 0 and 1, disabled on page 2.
            e.CanExecute = pageStepper.SelectedPage < pageStepper.PageCount - 1;
            e.Handled = true;
        }

        private static void NavigateRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((PageStepper)sender).SelectedPage++;
            e.Handled = true;
        }
    }
}
