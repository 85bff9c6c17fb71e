/*
 * Reads and writes an asset's Guid as a string attribute on a SketchUp entity.
 */
using System;

using Eltador.Assets;

namespace LightEditing
{
	public class AssetIdentity
	{
		public const string AssetTypeName = "Eltador.Asset";
		public const string IdAttributeName = "Id";

		/// <summary>
		/// Returns Guid.Empty if the dictionary lookup gives null or the value is null or empty.
		/// Any other text that is not a Guid makes new Guid throw FormatException.
		/// </summary>
		public Guid GetAssetId(EntityKey entity)
		{
			var dict = ((SketchupEntity)entity).AttributeDictionary(StringTable.GetString2(9108), false);
			var str = dict?[StringTable.GetString2(9135)];
			if (string.IsNullOrEmpty(str))
			{
				return Guid.Empty;
			}
			return new Guid(str);
		}

		public void SetAssetId(EntityKey entity, AssetDefinition byId)
		{
			((SketchupEntity)entity).AttributeDictionary(StringTable.GetString2(9108), true)[StringTable.GetString2(9135)] = byId.Id.ToString();
		}
	}
}
