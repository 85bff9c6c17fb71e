using Eltador.Localization.Dto;
using System;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Defines an interface for an item in a query group.
	/// </summary>
	public interface IQueryGroupItem
	{
		/// <summary>
		/// Identity used to distinguish items within a query group.
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// Localized display name of the item.
		/// </summary>
		LocalizedString Name { get; }
	}
}
