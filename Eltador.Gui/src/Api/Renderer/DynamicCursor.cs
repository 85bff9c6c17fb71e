using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Eltador.Gui.Api.Renderer
{
	/// <summary>
	/// A cursor drawn by WPF: its content is shown centred on <see cref="Position"/> (screen
	/// pixels) in a small transparent window that clicks pass through, while the element under it
	/// hides the system cursor.
	/// </summary>
	public class DynamicCursor
	{
		private const int GWL_EXSTYLE = -20;
		private const long WS_EX_TRANSPARENT = 0x20;
		private const long WS_EX_TOOLWINDOW = 0x80;
		private const long WS_EX_NOACTIVATE = 0x08000000;

		private Window _window;
		private Point _position;
		private bool _isVisible;

		/// <summary>
		/// What is drawn as the cursor.
		/// </summary>
		public UIElement Content { get; set; }

		/// <summary>
		/// The hot spot in screen pixels: the centre of the content.
		/// </summary>
		public Point Position
		{
			get => _position;
			set
			{
				_position = value;
				UpdatePlacement();
			}
		}

		public bool IsVisible
		{
			get => _isVisible;
			set
			{
				_isVisible = value;
				if (value)
				{
					EnsureWindow().Show();
					UpdatePlacement();
				}
				else
				{
					_window?.Hide();
				}
			}
		}

		private Window EnsureWindow()
		{
			if (_window != null)
			{
				return _window;
			}

			_window = new Window
			{
				WindowStyle = WindowStyle.None,
				AllowsTransparency = true,
				Background = Brushes.Transparent,
				ShowInTaskbar = false,
				ShowActivated = false,
				Topmost = true,
				IsHitTestVisible = false,
				Focusable = false,
				SizeToContent = SizeToContent.WidthAndHeight,
				Content = Content
			};
			_window.SourceInitialized += (_, _) =>
			{
				var handle = new WindowInteropHelper(_window).Handle;
				var style = GetWindowLongPtr(handle, GWL_EXSTYLE).ToInt64();
				SetWindowLongPtr(handle, GWL_EXSTYLE, new IntPtr(style | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE));
			};
			_window.SizeChanged += (_, _) => UpdatePlacement();
			return _window;
		}

		private void UpdatePlacement()
		{
			if (_window == null || !_isVisible)
			{
				return;
			}

			// Screen pixels to the window's device-independent units.
			var fromDevice = PresentationSource.FromVisual(_window)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
			var position = fromDevice.Transform(_position);
			_window.Left = position.X - _window.ActualWidth / 2;
			_window.Top = position.Y - _window.ActualHeight / 2;
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
		private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
		private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
	}
}
