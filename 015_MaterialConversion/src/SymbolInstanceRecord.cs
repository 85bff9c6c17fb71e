using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// An object reference's asset has been set.
	/// </summary>
	public sealed class SymbolInstanceRecord: ChangeRecord
	{
		#region - Fields

		/// <summary>
		/// Asset object.
		/// </summary>
		readonly AssetObject Asset;

		#endregion

		#region - Initialization

		/// <summary>
		/// Construct a change.
		/// </summary>
		/// <param name="metadata">Metadata at the time of the change.</param>
		/// <param name="id">Object id.</param>
		/// <param name="entity">Asset object.</param>
		public SymbolInstanceRecord(CallbackMetadata metadata, VgsId id, AssetObject entity): base(metadata, id)
		{
			// The asset object is stored by reference as it was passed in, and null is not
			// rejected.
			Asset = entity;
		}

		#endregion

		#region - Exposed Properties

		/// <summary>
		/// Asset object.
		/// </summary>
		public AssetObject AssetObject { get { return Asset; } }

		#endregion

	}
}
