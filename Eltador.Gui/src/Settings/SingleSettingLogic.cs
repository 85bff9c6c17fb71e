/*
 * Attaches a setting object to a WPF element and gives that element a Reset command that restores
 * the setting's default. The first time a setting is attached to a UIElement, a Reset binding and
 * a preview left-click handler are added to it. A double-click inside a Thumb executes Reset from
 * that thumb, and the command routes up to the element holding the binding, which reads its
 * attached setting.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Eltador.Gui.Settings
{
	public static class SingleSettingLogic
	{
		public static readonly RoutedCommand Reset = new RoutedCommand(nameof(Reset), typeof(SingleSettingLogic));

		public static readonly DependencyProperty SettingProperty =
			DependencyProperty.RegisterAttached("Setting", typeof(EltadorSettings.ICurrentSingleSetting), typeof(SingleSettingLogic),
				new PropertyMetadata(null, OnSettingChanged));

		public static EltadorSettings.ICurrentSingleSetting GetSetting(DependencyObject obj)
		{
			return (EltadorSettings.ICurrentSingleSetting)obj.GetValue(SettingProperty);
		}

		public static void SetSetting(DependencyObject obj, Eltador.EltadorSettings.ICurrentSingleSetting value)
		{
			obj.SetValue(SettingProperty, value);
		}

		private static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is UIElement element)
			{
				// Checking for an existing binding keeps a repeated assignment from adding a
				// second binding and handler. The binding stays if the setting is later cleared.
				if (!element.CommandBindings.Cast<CommandBinding>().Any(b => b.Command == Reset))
				{
					element.CommandBindings.Add(new CommandBinding(Reset, OnReset, CanReset));
					element.PreviewMouseLeftButtonDown += UIElement_PreviewMouseLeftButtonDown;
				}
			}
		}

		private static void UIElement_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
			{
				if (e.OriginalSource is DependencyObject originalSource && originalSource.TryFindAncestor(out System.Windows.Controls.Primitives.Thumb thumb))
				{
					Reset.Execute(null, thumb);
					// Marking it handled stops the double-click from continuing as an ordinary
					// mouse-down.
					e.Handled = true;
				}
			}
		}

		private static void CanReset(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			var setting = GetSetting((UIElement)sender);

			// A null or cleared setting disables Reset.
			e.CanExecute = setting?.CanSetToDefault ?? false;
		}

		private static void OnReset(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			GetSetting((UIElement)sender).SetToDefault();
		}
	}
}
