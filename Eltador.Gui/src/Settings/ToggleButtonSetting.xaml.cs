/*
 * Code-behind for a toggle-button settings row that only loads its XAML and exposes three
 * dependency properties for the content, width and checked state that the row presents.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Eltador.EltadorSettings;

namespace Eltador.Gui.Settings
{
    /// <summary>
    /// Interaktionslogik für ToggleButtonSetting.xaml
    /// </summary>
    public partial class ToggleButtonSetting : UserControl
    {
        #region Fields

        /// <summary>
        /// All three properties are typed as object and default to null, so any value is accepted
        /// and no type checking, coercion or change callback happens at this level.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonContentProperty = DependencyProperty.Register(
            "ToggleButtonContent", typeof(Object), typeof (ToggleButtonSetting), new PropertyMetadata(default(Object)));

        public Object ToggleButtonContent
        {
            get { return GetValue(ToggleButtonContentProperty); }
            set { SetValue(ToggleButtonContentProperty, value); }
        }

        public static readonly DependencyProperty ToggleButtonWidthProperty = DependencyProperty.Register(
            "ToggleButtonWidth", typeof (Object), typeof (ToggleButtonSetting), new PropertyMetadata(default(Object)));

        public Object ToggleButtonWidth
        {
            get { return GetValue(ToggleButtonWidthProperty); }
            set { SetValue(ToggleButtonWidthProperty, value); }
        }

        public static readonly DependencyProperty ToggleButtonIsCheckedProperty = DependencyProperty.Register(
            "ToggleButtonIsChecked", typeof(Object), typeof(ToggleButtonSetting), new PropertyMetadata(default(Object)));

        public Object ToggleButtonIsChecked
        {
            get { return GetValue(ToggleButtonIsCheckedProperty); }
            set { SetValue(ToggleButtonIsCheckedProperty, value); }
        }

        #endregion

        #region Constructors

        public ToggleButtonSetting()
        {
            InitializeComponent();
        }

        #endregion
    }
}
