namespace Eltador.ComputerStats
{
	/// <summary>
	/// Differentiates between the different graphics adapter vendors.
	/// </summary>
	public enum AdapterType
	{
		/// <summary>
		/// To be used if the vendor is unknown (e.g. device ID not included in lookup-table).
		/// </summary>
		Unknown,
		/// <summary>
		/// <see href="https://www.nvidia.com/">nVidia</see>
		/// </summary>
		Nvidia,
		/// <summary>
		/// <see href="https://www.amd.com/">AMD</see>
		/// </summary>
		Amd
	}
}
