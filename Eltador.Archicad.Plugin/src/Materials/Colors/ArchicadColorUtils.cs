using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Materials.Colors;

public static class ArchicadColorUtils
{
	/// <summary>
	/// Converts a dvec3 to an ApiRgbColor.
	/// </summary>
	/// <param name="color">The dvec3 color to convert.</param>
	/// <returns>The converted ApiRgbColor.</returns>
	public static dvec3 ToDvec3(this ApiRgbColor color) => new(color.Red, color.Green, color.Blue);

	public static ApiRgbColor ToApiRgbColor(this dvec3 color)
	{
		return new ApiRgbColor
		{
			Red = color.r,
			Green = color.g,
			Blue = color.b
		};
	}

	/// <summary>
	/// Converts an ExplicitColor to an ApiRgbColor.
	/// </summary>
	/// <param name="explicitColor">The ExplicitColor to convert.</param>
	/// <returns>The converted ApiRgbColor.</returns>
	public static ApiRgbColor ToApiRgbColor(this ExplicitColor explicitColor)
	{
		// Copies the channels as they are, with no range conversion.
		return new ApiRgbColor
		{
			Red = explicitColor.Color.r,
			Green = explicitColor.Color.g,
			Blue = explicitColor.Color.b
		};
	}

	/// <summary>
	/// Null never qualifies; otherwise the Archicad API's rule decides.
	/// </summary>
	public static bool ColorQualifiesForEmission(ExplicitColor? color)
	{
		return color != null
		       && ArchicadApiColorUtils.ColorQualifiesForEmission(color.Color.r, color.Color.g, color.Color.b);
	}
}
