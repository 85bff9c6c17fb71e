/*
 * A plain settable holder for one schema's GUID and names, including its storage, dictionary field
 * and two transaction names.
 */
namespace MaterialConversion
{
	using System;

	public class SchemaDefinition
	{
		#region Public Properties

		public string DictFieldName { get; set; }

		public Guid SchemaGuid { get; set; }

		public string SchemaName { get; set; }

		public string StorageName { get; set; }

		public string TransactionDeleteName { get; set; }

		public string TransactionStoreName { get; set; }

		#endregion Public Properties
	}
}
