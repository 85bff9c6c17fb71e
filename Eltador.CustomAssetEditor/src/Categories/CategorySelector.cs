/*
 * WPF control whose default style is looked up by its own type. It exposes the selected category,
 * a selected Id and the list of choices as dependency properties, and the first two bind two-way
 * by default. When the template is applied, the control picks up the combo box named
 * PART_ComboBox, and ReevaluateSelectedValue pulls that combo box's SelectedValue again from its
 * binding source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Eltador.CustomAssetEditor.Categories
{
    public class CategorySelector : Control
    {
        /// <summary>
        /// A template must give its ComboBox this name for the control to find it.
        /// </summary>
        public const string ComboBoxPartName = "PART_ComboBox";

        public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register(
            "SelectedCategory", typeof(Category), typeof(CategorySelector), new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedCategoryIdProperty = DependencyProperty.Register(
            "SelectedCategoryId", typeof(Guid), typeof(CategorySelector), new FrameworkPropertyMetadata(default(Guid), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AllCategoriesProperty =
            DependencyProperty.Register("AllCategories", typeof(IEnumerable<Category>), typeof(CategorySelector), new PropertyMetadata(null));

        private ComboBox _comboBox;

        public Category SelectedCategory
        {
            set => SetValue(SelectedCategoryProperty, value);
            get => (Category)GetValue(SelectedCategoryProperty);
        }

        public Guid SelectedCategoryId
        {
            set => SetValue(SelectedCategoryIdProperty, value);
            get => (Guid)GetValue(SelectedCategoryIdProperty);
        }

        public IEnumerable<Category> AllCategories
        {
            set => SetValue(AllCategoriesProperty, value);
            get => (IEnumerable<Category>)GetValue(AllCategoriesProperty);
        }

        static CategorySelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CategorySelector), new FrameworkPropertyMetadata(typeof(CategorySelector)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Stays null if the template has no part with that name or the part is not a ComboBox.
            _comboBox = GetTemplateChild(ComboBoxPartName) as ComboBox;
        }

        public void ReevaluateSelectedValue()
        {
            // UpdateTarget copies the source value into the combo box; this needs an applied
            // template, and when SelectedValue has no binding nothing happens.
            _comboBox.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateTarget();
        }
    }
}
