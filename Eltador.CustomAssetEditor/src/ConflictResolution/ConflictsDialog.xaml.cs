/*
 * Builds one sentence per save conflict and shows those sentences as the dialog's list. Describe
 * is static, so the same text can be made without opening a window.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Gui;

namespace Eltador.CustomAssetEditor.ConflictResolution
{
	/// <summary>
	/// Lists the conflicts that stopped a save, one line each.
	/// </summary>
	public partial class ConflictsDialog : DialogWindow
	{
		public ConflictsDialog(IEnumerable<CategoryConflict> conflicts)
		{
			InitializeComponent();
			// ToList reads the conflicts once, when the dialog is built, so later changes to the
			// source sequence never reach the list.
			ConflictList.ItemsSource = conflicts.Select(Describe).ToList();
		}

		public static string Describe(CategoryConflict conflict)
		{
			// A missing category gives empty quotes rather than an exception. For
			// CategoryDuplicate this is the existing category, and the local one comes from
			// ConflictingLocalCategory.
			var category = conflict.Category?.Name;
			// A conflict type without its own sentence is shown as the enum member's name.
			return conflict.ConflictType switch
			{
				ConflictType.CategoryModified => $"Category \"{category}\" was changed by someone else.",
				ConflictType.CategoryDeleted => $"Category \"{category}\" was deleted by someone else.",
				ConflictType.CategoryDuplicate => $"Category \"{conflict.ConflictingLocalCategory?.Name}\" was merged with the existing category \"{category}\".",
				ConflictType.AssetDeleted => $"Asset \"{conflict.AssetName}\" was deleted by someone else.",
				ConflictType.AssetRecategorized => $"Asset \"{conflict.AssetName}\" was moved to category \"{category}\" by someone else.",
				_ => conflict.ConflictType.ToString()
			};
		}
	}
}
