/*
 * Builds the message shown when loading a settings preset reports conflicts. Conflicts that are
 * not setting incompatibilities take priority: if any exist, only their reasons are returned, one
 * per line, and incompatibilities are dropped. Otherwise incompatibilities are grouped by setting,
 * and each group becomes a block headed by a localized line naming the preset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eltador.Localization;

namespace Eltador.Gui.Settings
{
	public static class PresetLoadingConflictFormatter
	{
		public static string Format(List<ISettingsApplicationConflict> conflicts, string settingsName)
		{
			// Group incompatibilities by containing setting
			List<ISettingIncompatibility> incompatibilities = conflicts.OfType<ISettingIncompatibility>().ToList();
			List<ISettingsApplicationConflict> otherConflicts = conflicts.Except(incompatibilities).ToList();
			// An empty conflict list yields an empty string, since both joins then have nothing to
			// join.
			if (otherConflicts.Any())
			{
				return string.Join("\n", otherConflicts.Select(c => c.Reason));
			}
			// Example: two incompatibilities on setting A and one on B give two blocks, each
			// starting with the same header, with A's block listing two reasons.
			return string.Join("\n", incompatibilities.GroupBy(c => c.Setting, (setting, settingConflicts) =>
			{
				StringBuilder builder = new StringBuilder(
					string.Format(Localization.VisualSettings.PresetLoad_ErrorOccurred_Conflicts, settingsName) + "\n");
				foreach (var conflict in settingConflicts)
				{
					builder.AppendLine(conflict.Reason);
				}
				return builder.ToString();
			}));
		}
	}
}
