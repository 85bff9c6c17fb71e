using System;


namespace RubyBindings
{
	// Implementation class to wrap an underlying ruby measurement object.
	internal class Measurement : RubyEntity, IMeasurable, IDeletable
	{
		/// <summary>
		/// Constructor for wrapping an underlying ruby object.
		/// </summary>
		public Measurement(RubyValue value) : base(value)
		{
		}

		// Implementation of property Minimum.
		public double Minimum => (double)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(5504));

		// Implementation of property Maximum.
		public double Maximum => (double)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(5521));

		// Implementation of property Average.
		public double Average => (double)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(5540));

		// Implementation of property Timestamp.
		public DateTimeOffset Timestamp
		{
			// Reading goes through the same generic getter as the other properties, with the
			// property name as its argument, and the resulting Ruby time is converted below.
			get => __get_timestamp(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(5561)));
			// The setter rebuilds a Ruby time from the DateTimeOffset; sub-second parts are
			// dropped because only whole fields are passed.
			set => RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(742), (RubyValue)StringTable.GetString(5561), __set_timestamp(value));
		}

		// Implementation of property Weight.
		public double Weight
		{
			get => (double)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(5582));
			set => RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(742), (RubyValue)StringTable.GetString(5582), (RubyValue)value);
		}

		// Implementation of property IsActive.
		public bool IsActive
		{
			get => (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(5599));
			set => RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(742), (RubyValue)StringTable.GetString(5599), (RubyValue)value);
		}

		// Method definition for registering a listener.
		public void AddListener(RubyEventArgs listener)
		{
			// Removal wraps the listener again rather than reusing the earlier wrapper, so it
			// depends on the Ruby side matching the two wrappers as equal.
			RubyValue wrapped = RubyRegistration.Wrap(listener);
			RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1607), wrapped);
		}

		// Method definition for removing a listener.
		public void RemoveListener(RubyEventArgs listener)
		{
			RubyValue wrapped = RubyRegistration.Wrap(listener);
			RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1632), wrapped);
		}

		// Helper to convert ruby input value to property Timestamp
		private static DateTimeOffset __get_timestamp(RubyValue rb_value)
		{
			// The array is read in second, minute, hour, day, month, year order; at least six
			// elements are required or indexing throws.
			RubyValue[] x = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, rb_value, (RubyId)StringTable.GetString(779));
			int second = (int)(long)x[0];
			int minute = (int)(long)x[1];
			int hour = (int)(long)x[2];
			int day = (int)(long)x[3];
			int month = (int)(long)x[4];
			int year = (int)(long)x[5];
			// The offset comes back in seconds; for example 3600 becomes a +01:00 offset.
			// DateTimeOffset throws if it is not whole minutes or exceeds 14 hours.
			int utcOffset = (int)(long)RubyApi.CallMethod(RubyApi.Interpreter, rb_value, (RubyId)StringTable.GetString(5628));
			return new DateTimeOffset(year, month, day, hour, minute, second, TimeSpan.FromSeconds(utcOffset));
		}

		// Helper to convert cs input value to property Timestamp
		private static RubyValue __set_timestamp(DateTimeOffset value)
		{
			RubyValue superClass = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(5649));
			// Offset.TotalSeconds is truncated to int, so +05:30 is passed as 19800.
			return RubyApi.CallMethod(RubyApi.Interpreter, superClass, (RubyId)StringTable.GetString(245), new RubyValue[] { (RubyValue)value.Year, (RubyValue)value.Month, (RubyValue)value.Day, (RubyValue)value.Hour, (RubyValue)value.Minute, (RubyValue)value.Second, (RubyValue)(int)value.Offset.TotalSeconds });
		}
	}
}
