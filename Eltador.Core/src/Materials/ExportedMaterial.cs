using Eltador.Cad.Materials;
using Eltador.RendererApi;

namespace Eltador.Materials
{
	/// <summary>
	/// Represents a material as received from the backend 
	/// </summary>
	public class ExportedMaterial : Material
    {
		/// <summary>
		/// upgradedBumpToDisplacementHeight stays null unless a bump texture was turned into
		/// displacement.
		/// </summary>
		public ExportedMaterial(string name, MaterialParameter material, TextureParams texture, double? upgradedBumpToDisplacementHeight = null)
		{
			Name = name;
			Material = material;
			Texture = texture;
			UpgradedBumpToDisplacementHeight = upgradedBumpToDisplacementHeight;
		}

		/// <summary> The basic material parameter fields </summary>
		public MaterialParameter Material { get; set; }
		/// <summary> The textures of the material, may be default if the material has no textures </summary>
		public TextureParams Texture { get; set; }

		/// <summary>
		/// When a bump texture is loaded as a material, because it is a displacement texture, we cannot use it directly because displacement
		/// textures, unlike bump textures, must be tied to a specific distance. Instead of asking the user for a distance, we
		/// apply a default displacement distance, and store it in this property, so we can show it to the user in the future.
		/// This is only set if a bump texture has been upgraded to displacement, and undefined otherwise.
		/// </summary>
		public double? UpgradedBumpToDisplacementHeight { get; set; }

		/// <summary>
		/// A shallow copy: reference-typed members are shared with the original, so changing them
		/// through the clone also changes the source.
		/// </summary>
		public ExportedMaterial Clone()
		{
			return (ExportedMaterial)MemberwiseClone();
		}

		/// <summary>
		/// Return a new empty instance of this
		/// </summary>
		public static ExportedMaterial Empty => new ExportedMaterial(null, new MaterialParameter(), new TextureParams());
	}
}
