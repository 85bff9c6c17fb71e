using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

using Eltador.Core.Gui;

namespace Eltador.Gui.Assets
{

    /// <summary>
    /// Paged grid of variants whose column count and panel height are derived from the item count,
    /// page size, column limit and variant size.
    /// </summary>
    public sealed class VariantSelector : PageStepper
    {
        public static readonly DependencyProperty MaxColumnsProperty;

        public static readonly DependencyProperty VariantSizeProperty;

        private static readonly DependencyPropertyKey ColumnsPropertyKey;

        public static readonly DependencyProperty ColumnsProperty;

        private static readonly DependencyPropertyKey VariantPanelMaxHeightPropertyKey;

        public static readonly DependencyProperty VariantPanelHeightProperty;

        /// <summary>
        /// Gets or sets the maximum number of columns the variation selector
        /// wants to display (default is 5).
        /// </summary>
        /// <value>The maximum number of columns to display.</value>
        public int MaxColumns
        {
            get => (int)GetValue(MaxColumnsProperty);
            set => SetValue(MaxColumnsProperty, value);
        }

        /// <summary>
        /// Called when <see cref="VariantSelector.MaxColumns"/>,
        /// <see cref="PageStepper.PageSize"/>, or
        /// <see cref="VariantSelector.VariantSize"/> dependency properties
        /// changed. Updates the generated <see cref="Columns"/> and
        /// <see cref="VariantPanelHeight"/> properties.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnGridSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VariantSelector)d).UpdateGeneratedProperties();
        }

        /// <summary>
        /// Set the size of one variant element. The height is used to
        /// calculate the height of the variant panel.
        /// </summary>
        /// <value>The variant's size.</value>
        public Size VariantSize
        {
            get => (Size)GetValue(VariantSizeProperty);
            set => SetValue(VariantSizeProperty, value);
        }

        /// <summary>
        /// Gets the determined amount of columns to display. This is set in
        /// <see cref="UpdateGeneratedProperties"/> and based on
        /// <see cref="VariantSelector.MaxColumns"/> and the number of items.
        /// </summary>
        /// <value>The determined number of columns.</value>
        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            private set => SetValue(ColumnsPropertyKey, value);
        }

        /// <summary>
        /// Gets the determined height of the variant panel (the panel
        /// displaying individual variations). This is set in
        /// <see cref="UpdateGeneratedProperties"/> and based on
        /// <see cref="VariantSelector.MaxColumns"/>,
        /// <see cref="VariantSelector.VariantSize"/> and
        /// <see cref="VariantSelector.PageSize"/>.
        /// </summary>
        /// <value>The determined panel height.</value>
        public double VariantPanelHeight
        {
            get => (double)GetValue(VariantPanelHeightProperty);
            private set => SetValue(VariantPanelMaxHeightPropertyKey, value);
        }

        /// <summary>
        /// Initializes static members of the <see cref="VariantSelector"/>
        /// class.
        /// </summary>
        static VariantSelector()
        {
            MaxColumnsProperty = DependencyProperty.Register(
                nameof(MaxColumns),
                typeof(int),
                typeof(VariantSelector),
                new PropertyMetadata(5, OnGridSizePropertyChanged));

            VariantSizeProperty = DependencyProperty.Register(
                nameof(VariantSize),
                typeof(Size),
                typeof(VariantSelector),
                new PropertyMetadata(
                    new Size(50.0, 50.0),
                    OnGridSizePropertyChanged));

            // readonly properties
            ColumnsPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(Columns),
                typeof(int),
                typeof(VariantSelector),
                new PropertyMetadata(0));
            // The public property is taken from the key so outside code can read Columns but only
            // this class can set it.
            ColumnsProperty = ColumnsPropertyKey.DependencyProperty;

            VariantPanelMaxHeightPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(VariantPanelHeight),
                typeof(double),
                typeof(VariantSelector),
                new PropertyMetadata(0.0));
            VariantPanelHeightProperty = VariantPanelMaxHeightPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(typeof(VariantSelector), new FrameworkPropertyMetadata(typeof(VariantSelector)));
            // PageSize belongs to the base class, so its metadata is overridden here to recompute
            // the derived properties when it changes.
            PageStepper.PageSizeProperty.OverrideMetadata(typeof(VariantSelector), new FrameworkPropertyMetadata(OnGridSizePropertyChanged));
        }

        /// <summary>
        /// Updates the control's generated properties. Should be called any
        /// time any dependency that might influence the outcome of those
        /// properties is updated. The generated properties are
        /// <see cref="Columns"/> and
        /// <see cref="VariantPanelHeight"/>.
        /// </summary>
        private void UpdateGeneratedProperties()
        {
            // Never more columns than items, so one item gives one column; with no items this
            // yields zero.
            Columns = Math.Min(Items.Count, MaxColumns);
            // Height covers only the rows of one page: 12 items, page size 8, 5 columns and 50
            // high gives ceil(8 / 5) = 2 rows, so 100. A MaxColumns of zero divides by zero and
            // yields an infinite or NaN height.
            VariantPanelHeight = VariantSize.Height * Math.Ceiling((double)Math.Min(Items.Count, PageSize) / MaxColumns);
        }

        /// <inheritdoc />
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Only scrolls pages while the pointer is over the content and no handler has already
            // consumed the wheel event.
            if(IsMouseOverContent && !e.Handled)
            {
                (e.Delta > 0 ? NavigateLeftCommand : NavigateRightCommand).Execute(null, this);

                // Marking the event handled stops an enclosing scroll viewer from also scrolling.
                e.Handled = true;

                // Forces navigation commands to re-evaluate CanExecute, since the page change does
                // not come from command-bound input.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <inheritdoc />
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // The column count depends on the item count, so it must be recomputed after every
            // collection change.
            UpdateGeneratedProperties();
        }

        /// <inheritdoc />
        protected override DependencyObject GetContainerForItemOverride()
        {
            var item = base.GetContainerForItemOverride();

            if(item is IInputElement element)
            {
                // Arrow keys are blocked on every generated container so focus does not move
                // between variant buttons.
                element.PreviewKeyDown += BlockKeyboardNavigation;
            }

            return item;
        }

        /// <summary>
        /// Blocks keyboard navigation in the specified variation container. This
        /// mainly means, that by pressing the arrow keys, the focus will not
        /// focus the next variation button. This method serves as event
        /// handler, which is added in
        /// <see cref="GetContainerForItemOverride"/>.
        /// </summary>
        /// <param name="sender">Parameter not used.</param>
        /// <param name="e">The event data.</param>
        private static void BlockKeyboardNavigation(object sender, KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    e.Handled = true;
                    break;

                default:
                    // Other keys pass through untouched so normal input such as Tab and Enter
                    // still works.
                    return;
            }
        }
    }
}
