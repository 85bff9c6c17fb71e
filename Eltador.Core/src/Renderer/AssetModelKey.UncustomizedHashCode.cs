using System;
using System.Collections.Generic;

namespace Eltador.Renderer;

public readonly partial struct AssetModelKey
{
	private partial class UncustomizedEqualityComparer_
	{
		/// <summary>
		/// Hashes the same fields that Equals compares: variant and source.
		/// </summary>
		public int GetHashCode(AssetModelKey obj)
		{
			return HashCode.Combine(obj.VariantId, obj.Source);
		}
	}
}
