/*
 * Holds the sound settings of an exported object: volume, the distances at full and at zero
 * volume, and a sound file. It can make a copy of itself or convert to a SoundSettings value.
 */
using System;
using LightEditing;

namespace Eltador.Sketchup.Plugin.Export
{
	[Serializable]
	public class SketchupSound
	{
		public double Volume { get; set; }

		public double DistanceAtFullVolume { get; set; }

		public double DistanceAtZeroVolume { get; set; }

		public string SoundFile { get; set; }

		/// <summary>
		/// MemberwiseClone copies the fields shallowly, but every field here is a value type or an
		/// immutable string, so the copy is independent.
		/// </summary>
		public virtual SketchupSound Clone()
		{
			return (SketchupSound)MemberwiseClone();
		}

		public SoundSettings ToSoundSettings()
		{
			return new SoundSettings
			{
				Volume = Volume,
				DistanceAtFullVolume = DistanceAtFullVolume,
				DistanceAtZeroVolume = DistanceAtZeroVolume,
				SoundFile = SoundFile
			};
		}
	}
}
