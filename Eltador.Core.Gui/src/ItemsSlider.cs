using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Represents a specialized flavour of a slider control which can be used to select
    /// items of an <see cref="ItemsControl"/>.
    /// </summary>
    public class ItemsSlider : Selector
    {
        /// <summary>
        /// Read-only for outside callers; only this class and subclasses can set it through the
        /// key.
        /// </summary>
        private static readonly DependencyPropertyKey MaximumPropertyKey = DependencyProperty.RegisterReadOnly(
            "Maximum",
            typeof(int),
            typeof(ItemsSlider),
            new PropertyMetadata(0));

        /// <summary>
        /// Identifies the dependency property <see cref="Maximum"/>.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            MaximumPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the dependency property <see cref="Header"/>.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(
                "Header",
                typeof(object),
                typeof(ItemsSlider),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets the maximum of the slider values.
        /// </summary>
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            protected set { SetValue(MaximumPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the Header of the slider.  This can be any object
        /// or a string.
        /// </summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Maintains the maximum value when items are added or removed.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // An empty list gives -1, so bindings on Maximum must cope with a negative value; with
            // 5 items it is 4.
            Maximum = Items.Count - 1;
        }

        static ItemsSlider()
        {
            // Makes the control look up a default style keyed by its own type instead of the
            // Selector style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ItemsSlider), new FrameworkPropertyMetadata(typeof(ItemsSlider)));
        }
    }
}
