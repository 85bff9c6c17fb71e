/*
 * Copies the VisualStateGroups defined on a DataTemplate's root element onto the element that gets
 * the attached property. On each change the element's groups are cleared, then the template is
 * instantiated with LoadContent and its root's groups are added. Setting null only clears the
 * groups. The template's root must be a FrameworkElement, or the cast throws.
 */
using System.Linq;
using System.Windows;

namespace Eltador.Core.Gui
{
	public static class VisualStates
	{
		public static readonly DependencyProperty VisualStatesTemplateProperty =
			DependencyProperty.RegisterAttached("VisualStatesTemplate", typeof(DataTemplate), typeof(VisualStates),
				new PropertyMetadata(null, OnVisualStatesTemplateChanged));

		public static DataTemplate GetVisualStatesTemplate(FrameworkElement obj)
		{
			return (DataTemplate)obj.GetValue(VisualStatesTemplateProperty);
		}

		public static void SetVisualStatesTemplate(FrameworkElement obj, DataTemplate value)
		{
			obj.SetValue(VisualStatesTemplateProperty, value);
		}

		private static void OnVisualStatesTemplateChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var visualStateGroups = VisualStateManager.GetVisualStateGroups((FrameworkElement)d);
			visualStateGroups.Clear();

			if (e.NewValue != null)
			{
				// LoadContent builds a new tree on every change, so elements sharing one template
				// get their own group instances.
				foreach (VisualStateGroup visualStateGroup in VisualStateManager
						.GetVisualStateGroups((FrameworkElement)((DataTemplate)e.NewValue)
						.LoadContent()).Cast<VisualStateGroup>())
				{
					visualStateGroups.Add(visualStateGroup);
				}
			}
		}
	}
}
