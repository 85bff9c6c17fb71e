namespace Eltador.License
{
	/// <summary>
	///     Describes possible states of a license.
	/// </summary>
	public enum LicenseStatus
	{
		/// <summary>
		///     License status is normal. Everything ok.
		/// </summary>
		NORMAL,

		/// <summary>
		///     Trial license is held.
		/// </summary>
		TRIAL,

		/// <summary>
		///     Trial is over.
		/// </summary>
		TRIAL_EXPIRED,

		/// <summary>
		///     It was not possible to activate the license.
		/// </summary>
		ACTIVATION_FAILED,

		/// <summary>
		///     The license expired.
		/// </summary>
		LICENSE_EXPIRED,

		/// <summary>
		///     It was not possible to reach the license server.
		/// </summary>
		SERVER_UNREACHABLE,

		/// <summary>
		///     No floating license slot available.
		/// </summary>
		NO_FLOATING_SLOT,

		/// <summary>
		///     License is deactivated.
		/// </summary>
		DEACTIVATED,

		/// <summary>
		///     A generic error occured.
		/// </summary>
		GENERIC_ERROR
	}
}
