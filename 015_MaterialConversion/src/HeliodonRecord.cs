using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// An object reference's heliodon data has changed.
	/// </summary>
	public sealed class HeliodonRecord: ChangeRecord
	{
		#region - Fields

		/// <summary>
		/// Target heliodon object.
		/// </summary>
		readonly Location HeliodonLocation;

		#endregion

		#region - Initialization

		/// <summary>
		/// The location object is stored by reference as it was passed in.
		/// </summary>
		public HeliodonRecord(CallbackMetadata metadata, VgsId id, Location entity): base(metadata, id)
		{
			HeliodonLocation = entity;
		}

		#endregion

		#region - Exposed Properties

		/// <summary>
		/// Heliodon information.
		/// </summary>
		public Location Heliodon { get { return HeliodonLocation; } }

		#endregion

	}
}
