namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Describes the different web service contexts that Eltador can connect to.
	/// </summary>
	public enum PluginEndpointType
	{
		/// <summary>
		/// Represents the production endpoint.
		/// </summary>
		Production,

		/// <summary>
		/// Represents the sandbox endpoint.
		/// </summary>
		Sandbox,

		/// <summary>
		/// Represents the local endpoint.
		/// </summary>
		Local
	}
}
