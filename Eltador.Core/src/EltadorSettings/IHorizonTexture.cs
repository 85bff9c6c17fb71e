namespace Eltador.EltadorSettings
{
	/// <summary>
	/// An entry/item for the available skybox textures.
	/// </summary>
	public interface IHorizonTexture
	{
		/// <summary>
		/// Gets the name of the texture e.g. <c>Sky 011.unity</c>
		/// </summary>
		string FileName { get; }

		/// <summary>
		/// Gets the Id e.g. <c>Sky_011</c>
		/// </summary>
		string Id { get; }
	}
}
