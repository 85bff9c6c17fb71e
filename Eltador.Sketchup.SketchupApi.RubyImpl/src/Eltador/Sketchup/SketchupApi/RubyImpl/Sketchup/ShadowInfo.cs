/*
 * Wraps a Ruby ShadowInfo object and reads or writes its settings by key through the Ruby [] and
 * []= methods. Values come back as Ruby values and are cast to .NET types. The exception is
 * ShadowTime, which converts between DateTime and whole seconds since 1970-01-01.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class ShadowInfo : Entity, IShadowInfo
{
	public ShadowInfo(RubyValue value) : base(value)
	{
	}

	public double Latitude => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "Latitude");

	public double Longitude => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "Longitude");

	public double NorthAngle => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "NorthAngle");

	public dvec3 SunDirection => Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "SunDirection"));

	public DateTime ShadowTime
	{
		get
		{
			var shadowTimeTicks = (long)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "ShadowTime_time_t");
			// The stored value counts seconds since 1970-01-01, so 86400 gives 1970-01-02 00:00.
			return new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(shadowTimeTicks);
		}

		set
		{
			// Integer division drops any fraction of a second, so 1.7 seconds past the epoch is
			// written as 1.
			var seconds = (value - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerSecond;
			RubyApi.rb_funcallv(RubyApi.Do, Value, "[]=", "ShadowTime_time_t", seconds);
		}
	}

	public double TimeZoneOffset => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "TZOffset");
	
	public bool DisplayShadows
	{
		get => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "DisplayShadows");
		set => RubyApi.rb_funcallv(RubyApi.Do, Value, "[]=", "DisplayShadows", value);
	}

	public void AddObserver(IShadowInfoObserver observer)
	{
		// RemoveObserver looks up the Ruby object the same way, through
		// ShadowInfoObserver.GetRubyValue.
		var rubyObserver = ShadowInfoObserver.GetRubyValue(observer);
		RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", rubyObserver);
	}

	public void RemoveObserver(IShadowInfoObserver observer)
	{
		var rubyObserver = ShadowInfoObserver.GetRubyValue(observer);
		RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", rubyObserver);
	}
}
