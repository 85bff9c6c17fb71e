using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Service to return available skybox textures.
	/// </summary>
	public interface IHorizonTexturesProvider
	{
		/// <summary>
		/// Enumerates the skybox textures currently available for selection.
		/// </summary>
		IEnumerable<IHorizonTexture> GetAvailableTextures();
	}
}
