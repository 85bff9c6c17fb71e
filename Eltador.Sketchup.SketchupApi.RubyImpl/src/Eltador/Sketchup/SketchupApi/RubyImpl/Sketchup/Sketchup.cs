/*
 * Gives .NET code access to the Ruby Sketchup module: the active model, version, status bar,
 * length formatting, observers and timers. The static constructor caches the module, the GC class
 * and the version number. It also defines the Eltador module that the observer classes are created
 * under. Common observers are queued until a Ruby constant Common exists that answers
 * add_observer. A one-second repeating UI timer polls for it, and when it appears the timer is
 * stopped and the queued observers are attached. Frame change observers are tracked by the integer
 * id that Pages returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

public class Sketchup : ISketchup
{
	static Sketchup()
	{
		SketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
		GcClass = RubyApi.Do.rb_const_get(RubyApi.Object, "GC");

		var versionRubyValue = RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, "version_number");
		VersionNumber = (long)versionRubyValue;

		/*j: module Eltador; end*/
		RubyApi.Do.rb_define_module("Eltador");

		// Forces the static constructors of Layer and PolygonMesh to run now.
		Initialize_PythonEvalCode();
	}

	static void Initialize_PythonEvalCode()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Layer).TypeHandle);
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Geom.PolygonMesh).TypeHandle);
	}

	public static RubyValue SketchupModule { get; }

	public static RubyValue GcClass { get; }

	public static long VersionNumber { get; }

	/// <summary>
	/// Each access builds a new Model wrapper around the result of active_model.
	/// </summary>
	public IModel ActiveModel => new Model(RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, "active_model"));

	public string Version
	{
		get
		{
			var appNameRuby = RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, "app_name");
			var appName = (string)appNameRuby;

			var versionRuby = RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, "version");
			var version = (string)versionRuby;

			// The app name and version string are joined with one space.
			return appName + " " + version;
		}
	}

	long ISketchup.VersionNumber
		=> VersionNumber;

	public void AddObserver(IAppObserver observer)
	{
		var rubyObserver = AppObserver.GetRubyValue(observer);

		RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, "add_observer", rubyObserver);
	}

	public void AddObserver(ICommonObserver observer)
	{
		lock (_unregisteredCommonObservers)
		{
			// Once Common has been found, observers are registered with it straight away. Only
			// observers that were queued get the OnObserverAttached call.
			if (_hasCommon)
			{
				var rubyObserver = CommonObserver.GetRubyValue(observer);

				RubyValue clazz = RubyApi.Do.rb_const_get(RubyApi.Object, "Common");
				RubyApi.rb_funcallv(RubyApi.Do, clazz, "add_observer", rubyObserver);

				return;
			}

			_unregisteredCommonObservers.Add(observer);

			// Only the first queued observer starts the polling timer; later ones just join the
			// list.
			if (_unregisteredCommonObservers.Count == 1)
			{
				// Start timer
				RubyValue uiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");

				// The delegate is kept in a field so it stays referenced while Ruby holds it as
				// the timer block.
				_timerFunc = SearchForCommon;

				// Passing 1 and true makes the timer repeat every second; the returned id is what
				// SearchForCommon passes to stop_timer.
				int timerId = (int)RubyApi.Do.rb_block_call(uiModule,
					/*j: UI.start_timer 1, true */
					"start_timer", 2, new RubyValue[] { 
							1, true }, _timerFunc, RubyValue.Nil); // every second
				_timerId = timerId;
			}
		}
	}

	private readonly List<ICommonObserver> _unregisteredCommonObservers = [];
	private bool _hasCommon = false;
	private RubyApi.RubyBlockFunc? _timerFunc;
	private int _timerId;

	public int AddObserver(IFrameChangeObserver observer)
	{
		var rubyObserver = FrameChangeObserver.GetRubyValue(observer);
		var pagesModule = RubyApi.Do.rb_const_get(SketchupModule, "Pages");

		// Keep the returned id, because RemoveObserver(int) needs it to remove the observer.
		return (int)RubyApi.rb_funcallv(RubyApi.Do, pagesModule, "add_frame_change_observer", rubyObserver);
	}

	public void RemoveObserver(int frameChangeObserverId)
	{
		var pagesModule = RubyApi.Do.rb_const_get(SketchupModule, "Pages");

		RubyApi.rb_funcallv(RubyApi.Do, pagesModule, "remove_frame_change_observer", frameChangeObserverId);
	}

	private RubyValue SearchForCommon(RubyValue blockarg, RubyValue data, int numberOfParameters, RubyValue[] parameters)
	{
		// Checks that the constant exists before rb_const_get, so a missing Common only means
		// another poll a second later.
		var commonDefined = (bool)RubyApi.rb_funcallv(RubyApi.Do, RubyApi.Object, "const_defined?", "Common");

		if (commonDefined)
		{
			var common = RubyApi.Do.rb_const_get(RubyApi.Object, "Common");

			/*j: respond_to? :add_observer*/
			if ((bool)RubyApi.rb_funcallv(RubyApi.Do, common, "respond_to?", "add_observer"))
			{
				var uiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");

				// The timer is stopped before the observers are attached, so a successful poll
				// runs only once.
				RubyApi.rb_funcallv(RubyApi.Do, uiModule, "stop_timer", _timerId);

				lock (_unregisteredCommonObservers)
				{
					foreach (var observer in _unregisteredCommonObservers)
					{
						observer.OnObserverAttached();

						var rubyObserver = CommonObserver.GetRubyValue(observer);
						RubyApi.rb_funcallv(RubyApi.Do, common, "add_observer", rubyObserver);
					}

					// This is set inside the same lock as the queue, so a concurrent AddObserver
					// either queues before the flush or registers directly afterwards.
					_hasCommon = true;
				}
			}
		}

		return RubyValue.Nil;
	}

	public void SetStatusText(string statusText)
	{
		RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, "set_status_text", statusText);
	}

	public void SetVcbText(string label, string value)
	{
		// Writes the label to status field 1 and the value to status field 2.
		RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, /*j: Sketchup.set_status_text label, 1*/
			"set_status_text", label, 1);

		RubyApi.rb_funcallv(RubyApi.Do, SketchupModule, /*j: Sketchup.set_status_text value, 2*/
			"set_status_text", value, 2);
	}

	public string FormatLength(double length)
	{
		var lengthClass = RubyApi.Do.rb_const_get(RubyApi.Object, "Length");
		// The length is passed unconverted, and Ruby's Length#to_s does the formatting.
		var lengthInstance = RubyApi.rb_funcallv(RubyApi.Do, lengthClass, "new", length);
		return (string)RubyApi.rb_funcallv(RubyApi.Do, lengthInstance, "to_s");
	}

	/// <summary>
	/// execute the given action every interval.
	/// </summary>
	public void RegisterTimer(Action action, TimeSpan interval)
	{
		var uiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");

		var timerFunc = new RubyApi.RubyBlockFunc((RubyValue blockArg, RubyValue data, int numberOfParameters, RubyValue[] parameters) =>
		{
			action();
			return RubyValue.Nil;
		});

		RubyApi.Do.rb_block_call(
			uiModule,
			/*j: UI.start_timer interval, true */
			"start_timer", 2, [(RubyValue)interval.TotalSeconds, RubyValue.True],
			timerFunc, RubyValue.Nil);

		// The handle is never freed, so the delegate and its action live for the rest of the
		// process. This matches the repeating timer, which this method keeps no id to stop.
		GCHandle.Alloc(timerFunc); // prevent collection
	}
}
