/*
 * Stores and reads an asset's Guid and source type in a named attribute dictionary on a component
 * definition. WriteTo writes the Guid as a string and the source as REMOTE or LOCAL, and ReadFrom
 * reverses both.
 */
using Eltador.Cad.Assets;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.Plugin.Export
{
	public class AssetAttributeSerializer
	{
		public const string DictionaryName = "Eltador.Asset";
		public const string IdKey = "Id";
		public const string SourceKey = "Source";

		private const string RemoteSource = "REMOTE";
		private const string LocalSource = "LOCAL";

		public (Guid Id, AssetSourceType Source)? ReadFrom(IComponentDefinition definition)
		{
			// Unlike WriteTo, this passes false and then checks for null, and a null result means
			// the definition carries no asset tag.
			var attributeDictionary = definition.AttributeDictionary(DictionaryName, false);

			if (attributeDictionary == null)
				return null;

			var idString = attributeDictionary[IdKey];

			if (string.IsNullOrEmpty(idString))
				return null;

			var sourceString = attributeDictionary[SourceKey];
			// An absent or empty Source falls back to Remote. An unrecognized one throws
			// ArgumentOutOfRangeException, and a malformed Id makes the Guid constructor throw
			// FormatException.
			var source = string.IsNullOrEmpty(sourceString) ? AssetSourceType.Remote : ToAssetSourceType(sourceString);

			return (new Guid(idString), source);
		}

		public void WriteTo(IComponentDefinition definition, PlaceableAsset asset)
		{
			var attributeDictionary = definition.AttributeDictionary(DictionaryName, true);

			attributeDictionary[IdKey] = asset.Id.ToString();
			// An AssetSourceType other than Remote or Local throws here, after the Id has already
			// been written.
			attributeDictionary[SourceKey] = ToSerializedString(asset.AssetSource);
		}

		private string ToSerializedString(AssetSourceType assetSource)
			=> assetSource switch
			{
				AssetSourceType.Remote => RemoteSource,
				AssetSourceType.Local => LocalSource,
				_ => throw new ArgumentOutOfRangeException(nameof(assetSource)),
			};

		private AssetSourceType ToAssetSourceType(string serializedString)
			=> serializedString switch
			{
				RemoteSource => AssetSourceType.Remote,
				LocalSource => AssetSourceType.Local,
				_ => throw new ArgumentOutOfRangeException(nameof(serializedString)),
			};
	}
}
