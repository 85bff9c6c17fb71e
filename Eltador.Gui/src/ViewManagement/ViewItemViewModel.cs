/*
 * Holds a fixed snapshot of one CAD view for the view list. Name, document and project name are
 * read live from the wrapped view, while the favorite, linked-preset, sun-position and editing
 * flags are set once at construction.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.RendererApi;

namespace Eltador.Gui.ViewManagement
{
	public class ViewItemViewModel
	{
		public ViewItemViewModel(ICadView view, bool editingEnabled, bool hasDuplicateName, bool isFavorite,
			PresetReference? linkedPreset, EltadorAPI.TimeData? sunPosition)
		{
			View = view;
			// Editing is turned off whenever another view in the same document shares this name,
			// even if the caller allowed it. For example, editingEnabled true with
			// hasDuplicateName true gives false.
			EditingEnabled = editingEnabled && !hasDuplicateName;
			IsFavorite = isFavorite;
			LinkedPreset = linkedPreset;
			SunPosition = sunPosition;
			HasDuplicateName = hasDuplicateName;
		}

		public ICadView View { get; }

		public string Name => View.Name;

		public ICadDocument Document => View.Document;

		public string ProjectName => Document.Name;

		public bool IsFavorite { get; }

		public bool EditingEnabled { get; }

		public bool HasDuplicateName { get; }

		public bool IsLinked => LinkedPreset.HasValue;

		public PresetReference? LinkedPreset { get; }

		public bool HasExplicitSunPosition => SunPosition.HasValue;

		public EltadorAPI.TimeData? SunPosition { get; }
	}
}
