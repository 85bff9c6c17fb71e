/*
 * Page info that passes its source and trace writer to the base class, while every text property
 * it overrides throws NotSupportedException, so callers must not read any of them.
 */
namespace App.Tracing
{
	public class CachedPageInfo : PageInfoBase
	{
		public CachedPageInfo(PageSource source, TraceWriterBase traceWriter) : base(source, traceWriter)
		{
		}
		public override string Title
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}
		public override string Subtitle
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}
		public override string Summary
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}
		public override string Category
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}
		public override string Label
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}
	}
}
