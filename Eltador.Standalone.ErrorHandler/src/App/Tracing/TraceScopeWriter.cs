/*
 * A trace writer whose methods do nothing: IsEnabled reports false for every level and BeginScope
 * returns null.
 */
using System;

namespace App.Tracing
{
	public class TraceScopeWriter : TraceWriterBase
	{
		public void WriteEntry(TraceLevel level, string message)
		{
		}
		public IDisposable BeginScope(string name, string details = null)
		{
			return null;
		}
		public void EndScope(TraceLevel level)
		{
		}
		public bool IsEnabled(TraceLevel level)
		{
			return false;
		}
	}
}
