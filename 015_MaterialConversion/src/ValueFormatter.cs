/*
 * Formats a value as its ToString text and ignores the document argument.
 */
namespace MaterialConversion
{
	public class ValueFormatter : IFormatter
	{
		public string FormatValue(DocumentId document,
			IValue value)
		{
			return value.ToString();
		}
	}
}
