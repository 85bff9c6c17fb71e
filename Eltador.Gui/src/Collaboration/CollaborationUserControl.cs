using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Gui.Collaboration
{
	/// <summary>
	/// Base of the collaboration issue views: gives focus to an element of the view and lets the
	/// multi-line inputs take Enter as a line break.
	/// </summary>
	public class CollaborationUserControl : UserControl
	{
		/// <summary>
		/// Makes the element the focused element of its focus scope and gives it keyboard focus.
		/// </summary>
		protected void SetFocusElement(IInputElement element)
		{
			if (element is DependencyObject dependencyObject)
			{
				FocusManager.SetFocusedElement(FocusManager.GetFocusScope(dependencyObject), element);
			}

			Keyboard.Focus(element);
		}

		/// <summary>
		/// Enter in a multi-line input inserts a line break at the caret instead of reaching the
		/// default button or the key bindings around the view; Enter with a modifier is left to
		/// them.
		/// </summary>
		protected void MultiLineTextInput_OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return || Keyboard.Modifiers != ModifierKeys.None || sender is not TextBox textBox || textBox.IsReadOnly)
			{
				return;
			}

			var caretIndex = textBox.SelectionStart;
			textBox.SelectedText = Environment.NewLine;
			textBox.CaretIndex = caretIndex + Environment.NewLine.Length;
			e.Handled = true;
		}
	}
}
