using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// Abstract baseclass used to describe any change to the document that we need to keep track of.
	/// </summary>
	public abstract class ChangeRecord
	{

		#region - Fields

		/// <summary>
		/// Object id.
		/// </summary>
		readonly VgsId ObjectId;

		/// <summary>
		/// Metadata at the time.
		/// </summary>
		readonly CallbackMetadata ChangeMetadata;

		#endregion

		#region - Initialization

		/// <summary>
		/// Construct a change record.
		/// </summary>
		/// <param name="metadata">Metadata at the time of the change.</param>
		/// <param name="objId">Object id.</param>
		protected ChangeRecord(CallbackMetadata metadata, VgsId objId)
		{
			// Metadata and id are fixed at construction, and subclasses can only replace how Id is
			// read.
			ChangeMetadata = metadata;
			ObjectId = objId;
		}

		#endregion

		#region - API

		/// <summary>
		/// Sollavex object id associated with this change, if the specific object has one. Not all changes send objects references around.
		/// </summary>
		public virtual VgsId Id { get { return ObjectId; } }

		/// <summary>
		/// Get the metadata for this object change
		/// </summary>
		public CallbackMetadata Metadata { get { return ChangeMetadata; } }

		#endregion

	}
}
