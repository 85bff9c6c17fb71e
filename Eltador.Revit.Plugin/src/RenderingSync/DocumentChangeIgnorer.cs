/*
 * Acts as a reference-counted flag: each StartIgnoring call increments a counter and returns a
 * handle whose disposal decrements it, so IsIgnoring stays true until every outstanding handle is
 * disposed.
 */
using System;
using System.Threading;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class DocumentChangeIgnorer
	{
		private class StopIgnoring : Disposable
		{
			private readonly DocumentChangeIgnorer _ignorer;

			private bool _isDisposed;

			public StopIgnoring(DocumentChangeIgnorer ignorer)
			{
				_ignorer = ignorer;
			}

			protected override void Dispose(bool disposing)
			{
				// The flag makes repeated Dispose calls decrement only once.
				if (!_isDisposed)
				{
					_isDisposed = true;
					Interlocked.Decrement(ref _ignorer._ignored);
				}
			}
		}


		private int _ignored;

		public bool IsIgnoring => _ignored > 0;


		public IDisposable StartIgnoring()
		{
			Interlocked.Increment(ref _ignored);
			return new StopIgnoring(this);
		}
	}
}
