/*
 * Lists every settings source from a metadata provider, sorted by name, for a link dialog. It
 * builds the dialog's localized title and body from the settings title and the view's name. It
 * preselects the source whose identifier matches the view's current visual settings, or else the
 * first source. The provider must have at least one metadata entry, because the fallback reads
 * settings[0] and throws on an empty list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eltador.Base;
using Eltador.EltadorViews;
using Eltador.Localization;
using Eltador.Material;

namespace Eltador.Gui.SceneManagement
{
    public class LinkSettingDialogViewModel : BaseViewModel
    {
        private LinkSettingsSource _selectedSetting;

        public LinkSettingDialogViewModel(EltadorViewData eltadorView, IReadonlyParameterMetadataProvider settingsProvider)
        {
            var settings = new List<LinkSettingsSource>();
            // The sort uses the default string comparer on Name, so names "B", "A" become A, B,
            // and A is the fallback selection.
            var settingsViews = settingsProvider.AllMetadata
                .Select(m => new LinkSettingsSource {Identifier = m.Id, Name = m.Name})
                .OrderBy(x => x.Name).ToList();
            settings.AddRange(settingsViews);

            LinkDialogTitle = string.Format(Localization.ViewManagement.CadViews_LinkSetting_Title, VisualSettings.VisualSettings_Title);
            LinkDialogBody = string.Format(Localization.ViewManagement.CadViews_LinkSetting_Body, VisualSettings.VisualSettings_Title, eltadorView.ViewReference.Name);
            Settings = new ReadOnlyCollection<LinkSettingsSource>(settings);

            // With no current visual settings, or an identifier that matches no entry, the
            // selection falls back to the alphabetically first source.
            if (eltadorView.VisualSettings != null)
                SelectedSetting = settingsViews.FirstOrDefault(s =>
                                  s.Identifier == eltadorView.VisualSettings.Identifier) ?? settings[0];
            else
                SelectedSetting = settings[0];
        }

        public string LinkDialogTitle { get; }
        public string LinkDialogBody { get; }
        public IReadOnlyCollection<LinkSettingsSource> Settings { get; }

        public LinkSettingsSource SelectedSetting
        {
            get => _selectedSetting;
            set => SetAndRaiseIfChanged(ref _selectedSetting, value);
        }
    }
}
