/*
 * Tracks open, activate, deactivate and close events of registered WPF windows and raises
 * WindowActionGenerated with a dotted window path and, for close and deactivate, the seconds since
 * the matching open or activate. Start times sit in two static dictionaries keyed by window, and
 * an entry is removed when its duration is taken. SetupDependencies must be called before any
 * event arrives, because the renderer host record and the logger are used without checks. The
 * renderer host and its borderless owned panels are treated as one window. Panel activations count
 * as host activation, and host deactivation is reported later on the dispatcher so that a
 * following activation can cancel it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Eltador.Core.Gui.ClickTracking;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.ClickTracking
{
	/// <summary>
	/// Provides functions that track user interactions with Windows.
	/// </summary>
	public static class WindowActionReporter
	{
		/// <summary>
		/// Start times per window: Open and Activate set them, and Close and Deactivate read them
		/// and then remove them.
		/// </summary>
		private static readonly Dictionary<Window, DateTime> WindowActivatedLookup = new Dictionary<Window, DateTime>();
		private static readonly Dictionary<Window, DateTime> WindowOpenLookup = new Dictionary<Window, DateTime>();

		/// <summary>
		/// True while the renderer host counts as active, so repeated Activate events caused by
		/// focus moving between its panels are not reported.
		/// </summary>
		private static bool _renderWindowHostActive;
		/// <summary>
		/// Queued host deactivation report, aborted when the host or a panel is activated before it
		/// runs.
		/// </summary>
		private static DispatcherOperation _renderWindowDeactivatedOperation;
		private static IWindowRecord _rendererHostWindowRecord;
		private static ILogger _logger;

		public static void SetupDependencies(IWindowRecord rendererHostWindowRecord, ILogger logger)
		{
			_rendererHostWindowRecord = rendererHostWindowRecord;
			_logger = logger;
		}

		public static event EventHandler<WindowUserAction> WindowActionGenerated;

		public static bool IsEnabled { get; set; }

		public static void RegisterWindow(Window window)
		{
			// When disabled, no handlers are attached, so windows registered at that point stay
			// untracked even if tracking is enabled later.
			if (!IsEnabled)
			{
				return;
			}

			// Open is reported from Loaded, so a window that has already loaded cannot be
			// registered.
			if (window.IsLoaded)
			{
				throw new ArgumentException(nameof(window));
			}

			void OnWindowLoaded(object sender, RoutedEventArgs e)
			{
				OnWindowEvent(window, WindowAction.Open);
				// The handler detaches itself so Open is reported only once.
				window.Loaded -= OnWindowLoaded;
			}

			void WindowOnActivated(object sender, EventArgs e) => OnWindowEvent(window, WindowAction.Activate);

			void WindowOnDeactivated(object sender, EventArgs e) => OnWindowEvent(window, WindowAction.Deactivate);

			void WindowOnClosed(object sender, EventArgs e)
			{
				// Handlers are unhooked before Close is reported, so no later event from this
				// window reaches the lookups.
				window.Activated -= WindowOnActivated;
				window.Deactivated -= WindowOnDeactivated;
				window.Closed -= WindowOnClosed;
				OnWindowEvent(window, WindowAction.Close);
			}

			window.Loaded += OnWindowLoaded;

			window.Activated += WindowOnActivated;
			window.Deactivated += WindowOnDeactivated;
			window.Closed += WindowOnClosed;
		}

		private static void OnWindowEvent(Window window, WindowAction action)
		{
			double? TakeDuration(IDictionary<Window, DateTime> dictionary)
			{
				// Throws KeyNotFoundException when there is no start time, and the catch below
				// logs this instead of reporting.
				var durationSeconds = (DateTime.Now - dictionary[window]).TotalSeconds;
				dictionary.Remove(window);
				return durationSeconds;
			}

			try
			{
				if (!IsEnabled)
				{
					return;
				}

				// A true result means the renderer host or panel event is fully handled, and
				// nothing more is reported here.
				if (HandleRendererWindowEvent(window, action))
				{
					return;
				}

				double? duration = null;
				switch (action)
				{
					case WindowAction.Open:
						WindowOpenLookup[window] = DateTime.Now;
						break;
					case WindowAction.Close:
						// A Close with no recorded Open is dropped without a report.
						if (!WindowOpenLookup.ContainsKey(window))
						{
							return;
						}

						duration = TakeDuration(WindowOpenLookup);
						// Removes any leftover activation start, since no Deactivate is expected
						// after a close.
						WindowActivatedLookup.Remove(window);
						break;
					case WindowAction.Activate:
						WindowActivatedLookup[window] = DateTime.Now;
						break;
					case WindowAction.Deactivate:
						// Example: activation at 10:00:00 and deactivation at 10:00:05 give a
						// duration of 5.0.
						duration = TakeDuration(WindowActivatedLookup);
						break;
					default: throw new NotImplementedException();
				}

				WindowActionGenerated?.Invoke(null, new WindowUserAction(GenerateWindowPath(window), action, duration));
			}
			catch (KeyNotFoundException)
			{
				_logger.LogError($"No {Enum.GetName(typeof(WindowAction), action)} entry for {window.GetType().Name}");
			}
			catch (Exception exception)
			{
				_logger.LogException(exception);
			}
		}

		private static bool HandleRendererWindowEvent(Window window, WindowAction action)
		{
			var isRenderWindowHost = window == _rendererHostWindowRecord.Window;
			if (isRenderWindowHost)
			{
				switch (action)
				{
					case WindowAction.Open:
						return false;
					case WindowAction.Close:
						_renderWindowHostActive = false;
						return false;
					case WindowAction.Activate:
						_renderWindowDeactivatedOperation?.Abort();
						if (_renderWindowHostActive)
						{
							// If the render window was already active, then the window manager shifted focus of renderpanels.
							// This is just a result of the activation weirdness of this WPF application. In this case we do not want to report this event as an actual user action.
							return true;
						}

						_renderWindowHostActive = true;
						return false;
					case WindowAction.Deactivate:
						// Host deactivation is queued instead of reported now, so the immediate
						// report is skipped.
						ReportRenderWindowDeactivation(window);
						return true;
					default: throw new NotImplementedException();
				}
			}

			// Panels never produce their own reports; true is returned for every action.
			if (WindowIsRendererPanel(window))
			{
				switch (action)
				{
					case WindowAction.Activate:
						_renderWindowDeactivatedOperation?.Abort();
						if (!_renderWindowHostActive)
						{
							// Interaction with renderpanel focuses the renderwindows to support possible shortcut usage. In this case, we send a render window activation event.
							OnWindowEvent(_rendererHostWindowRecord.Window, WindowAction.Activate);
						}

						break;
					case WindowAction.Deactivate:
						ReportRenderWindowDeactivation(window);
						break;
				}

				return true;
			}

			return false;
		}

		private static void ReportRenderWindowDeactivation(Window window)
		{
			try
			{
				var renderHostWindow = _rendererHostWindowRecord.Window;
				// The duration is fixed now from the host's activation start, but the report runs
				// at Input priority. An activation that arrives first aborts it, so moving focus
				// from the host to its panel yields no deactivation.
				var pendingAction = new WindowUserAction(GenerateWindowPath(renderHostWindow), WindowAction.Deactivate, (DateTime.Now - WindowActivatedLookup[renderHostWindow]).TotalSeconds);
				_renderWindowDeactivatedOperation = window.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
				{
					WindowActionGenerated?.Invoke(null, pendingAction);
					WindowActivatedLookup.Remove(window);
					_renderWindowDeactivatedOperation = null;
					_renderWindowHostActive = false;
				}));
			}
			catch (KeyNotFoundException)
			{
				_logger.LogError($"No Activate entry for {window.GetType().Name}");
			}
			catch (Exception exception)
			{
				_logger.LogException(exception);
			}
		}

		/// <summary>
		/// A LoadingWindow always counts as a panel; otherwise a panel is a borderless window owned
		/// by the host that is not a ProgressWindow.
		/// </summary>
		private static bool WindowIsRendererPanel(Window window) =>
			window is LoadingWindow ||
			(window.Owner == _rendererHostWindowRecord.Window && window.WindowStyle == WindowStyle.None && !(window is ProgressWindow));

		private static string GenerateWindowPath(Window window)
		{
			// Walks up the Owner chain while windows are Eltador windows; the stack puts the
			// outermost owner first, so window B owned by A gives "A.B".
			var windowQueue = new Stack<string>();
			while (window.IsEltadorWindow())
			{
				windowQueue.Push(window.GetType().Name);
				window = window.Owner;
			}

			return string.Join(".", windowQueue);
		}
	}
}
