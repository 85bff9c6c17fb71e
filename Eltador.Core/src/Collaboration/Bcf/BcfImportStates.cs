namespace Eltador.Collaboration.Bcf
{
	/// <summary>
	/// Describes the outcome of a BCF import.
	/// </summary>
	public enum BcfImportStates
	{
		/// <summary>
		/// Zero means success; all other values are failures.
		/// </summary>
		Success = 0,
		InvalidProjectname = 1,
		GenericError = 2
	}
}
