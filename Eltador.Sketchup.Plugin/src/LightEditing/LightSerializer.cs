/*
 * Stores a light's settings as XML text in an entity's attribute dictionary and reads them back.
 * SerializeLight writes the object with one shared XmlSerializer, and SaveToEntity stores that
 * text. LoadFromEntity reads the text and returns null when it is absent; otherwise it sets the
 * entity's no-scale mask and hands the text to DeserializeLight. DeserializeLight parses the text
 * and passes the result through upgrade, which swaps a bare base light for a point light.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
	public class LightSerializer
	{
		#region Static

		public const string AttributeDictionaryName = "Eltador.Light";
		public const string LightDataKey = "LightData";

		/// <summary>
		/// The extra type list lets the base-typed serializer write and read these subclasses;
		/// serializing an unlisted subclass makes Serialize throw.
		/// </summary>
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(
			typeof(SketchupLight),
			new Type[] {
				typeof(SketchupPointLight),
				typeof(SketchupSpotLight),
				typeof(SketchupIesLight),
				typeof(SketchupLinearLight),
				typeof(SketchupRectangularLight),
				typeof(SketchupDiskLight)});

		#endregion


		#region Public functions

		public string SerializeLight(SketchupLight light)
		{
			using (var streamWriter = new MemoryStream())
			{
				_xmlSerializer.Serialize(streamWriter, light);
				var serializedData = streamWriter.ToArray();

				// The text is decoded as UTF-8, matching the UTF-8 re-encoding in
				// DeserializeLight.
				return Encoding.UTF8.GetString(serializedData);
			}
		}

		public SketchupLight DeserializeLight(string serializedData)
		{
			try
			{
				using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(serializedData)))
				using (var xmlReader = XmlReader.Create(memoryStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					var light = (SketchupLight)_xmlSerializer.Deserialize(xmlReader);
					// Every successful parse goes through upgrade, so callers never receive a bare
					// base-class instance.
					upgrade(ref light);

					return light;
				}
			}
			catch (InvalidOperationException)
			{
				// XmlSerializer reports malformed input as InvalidOperationException, so bad text
				// yields null; other exception types still propagate.
				return null;
			}
		}

		public SketchupLight LoadFromEntity(EntityKey instance)
		{
			var serializedData = ((SketchupEntity)instance)
				.AttributeDictionary(StringTable.GetString2(10111), false)
				?[StringTable.GetString2(5351)];

			if (serializedData == null)
			{
				return null;
			}

			// This runs before parsing, so the mask is applied even when the data then fails to
			// parse.
			setNoScaleMask(instance);

			return DeserializeLight(serializedData);
		}

		public void SaveToEntity(EntityKey instance, SketchupLight light)
		{
			// Unlike LoadFromEntity, this passes true and indexes the dictionary without a null
			// check.
			var data = SerializeLight(light);
			((SketchupEntity)instance).AttributeDictionary(StringTable.GetString2(10111), true)[StringTable.GetString2(5351)] = data;
		}

		#endregion


		#region Utils

		private void upgrade(ref SketchupLight light)
		{
			var lightType = light.GetType();

			if (lightType == typeof(SketchupLight))
			{
				// Only Luminosity carries over: a base light with luminosity 100 becomes a point
				// light with luminosity 100, and its other values keep their point-light defaults.
				light = new SketchupPointLight
				{
					Luminosity = light.Luminosity
				};
			}
		}

		#endregion


		#region Edits

		private void setNoScaleMask(EntityKey instance)
		{
			// The mask is written only when it differs from the full set of seven flags, so an
			// entity that is already locked is not rewritten.
			if (instance.Behavior.NoScaleMask != (DrawingBehaviorFlags.X | DrawingBehaviorFlags.Y | DrawingBehaviorFlags.Z | DrawingBehaviorFlags.XY | DrawingBehaviorFlags.XZ | DrawingBehaviorFlags.YZ | DrawingBehaviorFlags.Uniformly))
			{
				instance.Behavior.NoScaleMask = (DrawingBehaviorFlags.X | DrawingBehaviorFlags.Y | DrawingBehaviorFlags.Z | DrawingBehaviorFlags.XY | DrawingBehaviorFlags.XZ | DrawingBehaviorFlags.YZ | DrawingBehaviorFlags.Uniformly);
			}
		}

		#endregion
	}
}
