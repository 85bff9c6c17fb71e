/*
 * Treats two site materials as equal only when they have the same runtime type and the same fixed
 * colour, and hashes by colour alone, which stays consistent because equal materials always share
 * a colour. ColorOf maps walls and landmarks to one colour, streets to another and both ground
 * kinds to a third.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Eltador.SiteContext.DataTypes;

namespace Eltador.SiteContext;

internal class MaterialColorComparer : IEqualityComparer<SiteContextMaterial>
{
	private static readonly Color DefaultWallColor = (Color)ColorConverter.ConvertFromString("#C3C3C3");

	private static readonly Color StreetColor = (Color)ColorConverter.ConvertFromString("#787878");

	private static readonly Color GroundColor = (Color)ColorConverter.ConvertFromString("#A5A5A5");

	public static MaterialColorComparer Instance { get; } = new MaterialColorComparer();


	public bool Equals(SiteContextMaterial x, SiteContextMaterial y)
	{
		if (x.GetType() == y.GetType())
		{
			return ColorOf(x) == ColorOf(y);
		}
		return false;
	}

	public int GetHashCode(SiteContextMaterial material)
	{
		return ColorOf(material).GetHashCode();
	}

	public static Color ColorOf(SiteContextMaterial material)
	{
		if (!(material is SiteContextWallMaterial) && !(material is SiteContextLandmarkMaterial))
		{
			if (material is SiteContextStreetMaterial)
			{
				return StreetColor;
			}
			if (material is SiteContextGroundMaterial or SiteContextHiddenGroundMaterial)
			{
				return GroundColor;
			}
			// Roof and any other unlisted material types throw, so callers filter roofs out before
			// asking for a colour.
			throw new ArgumentException("Material type not recognised.", "material");
		}
		return DefaultWallColor;
	}
}
