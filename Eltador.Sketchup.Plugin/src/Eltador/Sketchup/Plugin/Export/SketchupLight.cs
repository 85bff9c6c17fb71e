/*
 * Light shapes that keep their dimensions in SketchUp units and build the matching renderer
 * LightDefinition when asked. The linear, disk and rectangular constructors seed their sizes from
 * fixed defaults through UnitConverter.ToSketchup, and their CreateDefinition methods convert
 * those sizes back with UnitConverter.FromSketchup. Every CreateDefinition copies the inherited
 * Luminosity into Intensity.
 */
using System;
using System.Runtime.CompilerServices;

using LightEditing;

namespace Eltador.Sketchup.Plugin.Export
{
	[Serializable]
	public class SketchupLinearLight : SketchupLight
	{
		public SketchupLinearLight()
		{
			// The default of 0.3 is given in the units FromSketchup returns and is stored
			// converted, so the property holds SketchUp units.
			Length = UnitConverter.ToSketchup(0.3d);
		}

		public double Length { get; set; }
		public override LightDefinition CreateDefinition()
		{
			return new LinearLightDefinition
				{
					Intensity = Luminosity,
					Length = UnitConverter.FromSketchup(Length)
				};
		}
	}

	[Serializable]
	public class SketchupDiskLight : SketchupLight
	{
		public SketchupDiskLight()
		{
			LightSourceRadius = UnitConverter.ToSketchup(0.3d);
		}

		public double LightSourceRadius { get; set; }
		public override LightDefinition CreateDefinition()
		{
			return new DiskLightDefinition
				{
					Intensity = Luminosity,
					LightSourceRadius = UnitConverter.FromSketchup(LightSourceRadius)
				};
		}
	}
	
	[Serializable]
	public class SketchupRectangularLight : SketchupLight
	{
		public SketchupRectangularLight()
		{
			Width = UnitConverter.ToSketchup(0.2d);
			Length = UnitConverter.ToSketchup(0.2d);
		}

		public double Width { get; set; }
		public double Length { get; set; }
		public override LightDefinition CreateDefinition()
		{
			return new RectangularLightDefinition
				{
					Intensity = Luminosity,
					Width = UnitConverter.FromSketchup(Length),
					Length = UnitConverter.FromSketchup(Width)
				};
		}
	}

	[Serializable]
	public class SketchupPointLight : SketchupLight
	{
		/// <summary>
		/// Point lights start with a zero source radius, and unlike the other shapes their radius
		/// goes into the definition without unit conversion.
		/// </summary>
		private const double defaultLightSourceRadius = 0.0;

		public SketchupPointLight()
		{
			LightSourceRadius = defaultLightSourceRadius;
		}

		public double LightSourceRadius { get; set; }
		public override LightDefinition CreateDefinition()
		{
			return new PointLightDefinition
				{
					Intensity = Luminosity,
					LightSourceRadius = LightSourceRadius
				};
		}
	}
}
