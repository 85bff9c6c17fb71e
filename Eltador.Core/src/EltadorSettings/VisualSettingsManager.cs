/*
 * Keeps the visual group of the user's settings in step with named presets stored inside the
 * document the renderer currently shows. Whenever the observed document changes, UpdatePresets
 * gets an embedded provider for it, or drops the provider when there is no accessible source. It
 * then loads the document's active preset into the user settings as a DocumentLoad. User edits to
 * visual settings set HasUnsavedChanges. Operations that switch, create, rename, duplicate, export
 * or reset presets first write the active preset back, so user edits are not lost. Failures while
 * writing to the document are rethrown as PresetWriteException, carrying the preset and the
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Helper;
using Eltador.Renderer;

namespace Eltador.EltadorSettings;

public class VisualSettingsManager : ObservableObject
{
    private readonly ISettingsDataProvider _userSettingsProvider;
    private readonly SettingsImporterExporter _settingsImporterExporter;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IEmbeddedSettingsProviderFactory _settingsProviderFactory;

    /// <summary>
    /// An empty SettingsData that serves as the content of new, reset and fallback presets. The
    /// same instance is handed to every caller that needs defaults.
    /// </summary>
    private readonly SettingsData _defaultVisualSettings;
    private readonly ILogger _logger;

    /// <summary>
    /// Null while no document is open or its source is inaccessible. AllPresets and
    /// GetActivePresetSettings check for null; the other preset operations assume a document is
    /// loaded.
    /// </summary>
    private IEmbeddedSettingsProvider _embeddedSettingsProvider;
    private bool _hasUnsavedChanges;
    /// <summary>
    /// The default value means no preset is active yet; SaveVisualSettingsIntoActivePresetAsync
    /// refuses to run in that state.
    /// </summary>
    private PresetReference _activePreset;

    public bool HasUnsavedChanges
    {
        get => _hasUnsavedChanges;
        private set => SetProperty(ref _hasUnsavedChanges, value);
    }

    public PresetReference ActivePreset
    {
        get => _activePreset;
        private set => SetProperty(ref _activePreset, value);
    }

    public IReadOnlyCollection<PresetReference> AllPresets
    {
        get
        {
            if (_embeddedSettingsProvider == null)
            {
                return new List<PresetReference>();
            }

            var presets = _embeddedSettingsProvider.AllMetadata
                .Select(m => new PresetReference(m.Id, m.Name))
                .ToList();

            // NOTE: The active preset does not need to exist in the document's data, if it was freshly created, or if
            // it was modified from one of the existsing presets, from which a setting changed, since the most recent
            // preset save. Make sure that is still contained in the preset list.
            if (!presets.Contains(ActivePreset))
            {
                presets.Add(ActivePreset);
            }

            // The list is sorted by name. GetActivePresetSettings uses the same name order to pick
            // a fallback preset, so both agree on which preset comes first.
            return presets.OrderBy(pr => pr.Name).ToList();
        }
    }

    public event EventHandler<PresetSavedEventArgs> PresetSaved;

    public VisualSettingsManager(
        ISettingsDataProvider userSettingsProvider,
        SettingsImporterExporter settingsImporterExporter,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IEmbeddedSettingsProviderFactory settingsProviderFactory,
        ILogger logger
    )
    {
        _userSettingsProvider = userSettingsProvider;
        _settingsImporterExporter = settingsImporterExporter;

        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        // Any property change on the observer, whichever property it is, rebuilds the provider and
        // reloads the visual settings.
        _rendererActiveDocumentObserver.PropertyChanged += (sender, args) => UpdatePresets();
        _settingsProviderFactory = settingsProviderFactory;

        _defaultVisualSettings = new SettingsData();

        _logger = logger;

        userSettingsProvider.SettingsDataChanged += OnSettingsDataChanged;

        // Runs once here, so a document that is already open at construction has its presets
        // loaded.
        UpdatePresets();
    }

    private void OnSettingsDataChanged(object sender, SettingsChangedEventArgs e)
    {
        switch (e.ChangeType)
        {
            case SettingsChangeType.User:
                // Only a change that touches at least one visual setting marks the preset dirty. A
                // change limited to non-visual settings leaves the flag as it is.
                if (e.ChangedSettings.Any(SettingsGroups.Visual.Contains))
                    HasUnsavedChanges = true;
                break;
            case SettingsChangeType.PresetLoad:
            case SettingsChangeType.DocumentLoad:
                HasUnsavedChanges = false;
                break;
            // Automated loads, such as the one in ResetPresetToDefaultAsync, neither set nor clear
            // the flag.
            case SettingsChangeType.Automated:
                break;
            case SettingsChangeType.NA:
            default:
                // NA and any unlisted change type throw, so every new SettingsChangeType must be
                // given a case here.
                throw new NotImplementedException();
        }
    }

    private void UpdatePresets()
    {
        // The check uses "is not false", so a null accessibility still creates a provider. Only an
        // explicit false drops it.
        _embeddedSettingsProvider = _rendererActiveDocumentObserver.Source != null &&
                                    _rendererActiveDocumentObserver.IsSourceAccessible is not false ?
            _settingsProviderFactory.CreateForDocument(_rendererActiveDocumentObserver.Source) :
            null;

        // GetActivePresetSettings also sets ActivePreset, so it runs before AllPresets is raised.
        // That way the refreshed list includes the active preset.
        _userSettingsProvider.LoadSettings(SettingsChangeType.DocumentLoad, GetActivePresetSettings(),
            SettingsGroups.Visual);

        RaisePropertyChanged(nameof(AllPresets));
    }

    public async Task CreatePresetAsync(string name)
    {
        await CreatePresetAsync(name, _defaultVisualSettings);
    }

    /// <remarks>
    /// WARNING: The following methods MUST NOT call "GetVisualSettings", since this loads a settings projection from
    /// the user's profile, not from the document, and may not contain settings, if some were relying on defaults only.
    /// </remarks>
    public async Task CreatePresetAsync(string name, SettingsData settingsData)
    {
        // The outgoing preset is saved first so that switching to the new preset does not throw
        // away the user's edits.
        if (ActivePreset != default)
        {
            await SaveVisualSettingsIntoActivePresetAsync();
        }

        // The requested name is checked against the current preset names, ignoring case, before it
        // is used.
        var preset = new PresetReference(Guid.NewGuid(), GetNextValidPresetName(name));
        // Besides storing the data, WriteNewPresetAsync marks the new preset as active in the
        // document and refreshes AllPresets.
        await WriteNewPresetAsync(settingsData, preset);

        // Loading as PresetLoad clears HasUnsavedChanges, because the loaded data is exactly what
        // was just written.
        _userSettingsProvider.LoadSettings(SettingsChangeType.PresetLoad, settingsData, SettingsGroups.Visual);

        ActivePreset = preset;
    }

    public async Task RenamePresetAsync(Guid presetId, string newName)
    {
        // For the active preset this writes pending edits first. For any other id it throws
        // KeyNotFoundException if the document has no such preset.
        await EnsureLatestPresetChangesAreSavedAsync(presetId);

        try
        {
            await _embeddedSettingsProvider.RenameAsync(presetId, newName);
        }
        catch (Exception e)
        {
            throw new PresetWriteException(new PresetReference(presetId, newName), _embeddedSettingsProvider.Document,
                e);
        }

        if (ActivePreset.Id == presetId)
        {
            // The backing field is changed in place instead of through the setter, so the change
            // notification has to be raised by hand.
            _activePreset.Name = newName;
            RaisePropertyChanged(nameof(ActivePreset));
        }

        RaisePropertyChanged(nameof(AllPresets));
    }

    public async Task<PresetReference> DuplicatePresetAsync(Guid presetId)
    {
        await EnsureLatestPresetChangesAreSavedAsync(presetId);

        // If the source data cannot be read, the default PresetReference is returned and nothing
        // is written.
        if (!_embeddedSettingsProvider.TryGetSettingsData(presetId, out SettingsData settingsData))
        {
            return default;
        }

        // The new name is the source preset's name, a space and a localized suffix, then made
        // unique against the current names.
        var name = _embeddedSettingsProvider.PresetName(presetId) + ' ' +
                   Eltador.Localization.VisualSettings.Preset_Duplicate_NameSuffix;
        var newPreset = new PresetReference(Guid.NewGuid(), GetNextValidPresetName(name));

        // Unlike CreatePresetAsync, the copy is written but not activated, and the user settings
        // are left untouched.
        await WritePresetAsync(settingsData, newPreset);

        RaisePropertyChanged(nameof(AllPresets));

        return newPreset;
    }

    public async Task SavePresetToFileAsync(Guid presetId, string filename)
    {
        await EnsureLatestPresetChangesAreSavedAsync(presetId);

        if (_embeddedSettingsProvider.TryGetSettingsData(presetId, out var data))
        {
            // If the data cannot be read, nothing is exported and no error is raised.
            _settingsImporterExporter.Export(filename, data);
        }
    }

    public async Task ResetPresetToDefaultAsync(Guid id)
    {
        await EnsureLatestPresetChangesAreSavedAsync(id);

        var name = _embeddedSettingsProvider.PresetName(id);
        // The id and the name are kept; only the content is replaced by the defaults.
        await WritePresetAsync(_defaultVisualSettings, new PresetReference(id, name));

        if (ActivePreset.Id == id)
        {
            // For the active preset the save in EnsureLatestPresetChangesAreSavedAsync has already
            // cleared HasUnsavedChanges. The Automated load leaves the flag false.
            _userSettingsProvider.LoadSettings(SettingsChangeType.Automated, _defaultVisualSettings,
                SettingsGroups.Visual);
        }
    }

    /// <summary>
    /// Shared precondition for operations that take a preset id. The active preset is saved first
    /// so the document holds its latest values; any other id must already exist in the document.
    /// </summary>
    private async Task EnsureLatestPresetChangesAreSavedAsync(Guid presetId)
    {
        if (presetId == ActivePreset.Id)
        {
            await SaveVisualSettingsIntoActivePresetAsync();
        }
        else
        {
            if (!_embeddedSettingsProvider.ContainsId(presetId))
            {
                throw new KeyNotFoundException("Invalid preset ID. No data has been stored for this preset ID.");
            }
        }
    }

    public async Task DeletePresetAsync(Guid id)
    {
        if (ActivePreset.Id == id)
        {
            // The first other preset in name order becomes the new active one. With only one
            // preset, First finds no match and throws InvalidOperationException before anything is
            // deleted.
            var index = AllPresets.First(p => p.Id != id).Id;
            await SetActivePresetAsync(index);
        }

        try
        {
            await _embeddedSettingsProvider.DeleteAsync(id);
        }
        catch (Exception e)
        {
            throw new PresetWriteException(AllPresets.First(p => p.Id == id), _embeddedSettingsProvider.Document, e);
        }

        RaisePropertyChanged(nameof(AllPresets));
    }

    public async Task SetActivePresetByNameAsync(string presetName)
    {
        // The name is compared exactly here; a preset that is already active returns at once
        // without touching the document.
        if (ActivePreset.Name == presetName)
        {
            return;
        }

        if (!_embeddedSettingsProvider.ContainsName(presetName))
        {
            throw new KeyNotFoundException("Invalid preset name.");
        }

        var matchingPresets = AllPresets.Where(x => x.Name == presetName);

        // If several presets share the name, the first one in name order is activated and a
        // warning is logged.
        if (matchingPresets.Count() > 1)
        {
            _logger.LogWarning($"Duplicate preset name detected: {presetName}");
        }

        var id = matchingPresets.FirstOrDefault().Id;
        await SetActivePresetAsync(id);
    }

    public async Task SetActivePresetAsync(Guid id)
    {
        if (id == ActivePreset.Id)
        {
            return;
        }

        if (!_embeddedSettingsProvider.ContainsId(id))
        {
            throw new KeyNotFoundException("Invalid preset ID");
        }

        // Edits go back into the outgoing preset before the switch, so they are kept.
        if (HasUnsavedChanges)
        {
            await SaveVisualSettingsIntoActivePresetAsync();
        }

        // The preset is marked active in the document first. The following load reads it back
        // through GetActivePresetSettings, which also updates ActivePreset.
        await ActivatePresetAsync(AllPresets.Single(p => p.Id == id));

        _userSettingsProvider.LoadSettings(SettingsChangeType.PresetLoad, GetActivePresetSettings(),
            SettingsGroups.Visual);
    }

    public async Task SaveVisualSettingsIntoActivePresetAsync()
    {
        var preset = ActivePreset;

        if (preset == default)
        {
            throw new InvalidOperationException("No active preset to save to.");
        }

        // What gets written is the current user settings, reduced to the visual group.
        var settingsData = _userSettingsProvider.CurrentSettingsData.GetSettingsProjection(SettingsGroups.Visual)
            .SettingsData;

        // The active preset may not be stored yet, for example the one generated for an empty
        // document in GetActivePresetSettings. In that case it is added as a new preset and
        // activated.
        if (_embeddedSettingsProvider.ContainsId(preset.Id))
        {
            await WritePresetAsync(settingsData, preset);
        }
        else
        {
            await WriteNewPresetAsync(settingsData, preset);
        }

        HasUnsavedChanges = false;
        // Raised only after the write has succeeded; a failed write throws before the flag is
        // cleared.
        PresetSaved?.Invoke(this, new PresetSavedEventArgs(preset));
    }

    private async Task WritePresetAsync(SettingsData settings, PresetReference preset)
    {
        try
        {
            // Stores the preset's name together with its settings under its id, replacing any data
            // already held for that id.
            await _embeddedSettingsProvider.SetAsync(preset.Id, new EmbeddedData<SettingsData>(preset.Name, settings));
        }
        catch (Exception e)
        {
            throw new PresetWriteException(preset, _embeddedSettingsProvider.Document, e);
        }
    }

    private async Task WriteNewPresetAsync(SettingsData settings, PresetReference preset)
    {
        try
        {
            // The preset is written first, then marked active in the document, and only then is
            // the list refreshed.
            await WritePresetAsync(settings, preset);
            await ActivatePresetAsync(preset);

            RaisePropertyChanged(nameof(AllPresets));
        }
        catch (Exception e)
        {
            throw new PresetWriteException(preset, _embeddedSettingsProvider.Document, e);
        }
    }

    private async Task ActivatePresetAsync(PresetReference preset)
    {
        try
        {
            await _embeddedSettingsProvider.SetActivePresetIdAsync(preset.Id);
        }
        catch (Exception e)
        {
            throw new PresetWriteException(preset, _embeddedSettingsProvider.Document, e);
        }
    }

    /// <remarks>
    /// WARNING: The following methods MUST NOT call "GetVisualSettings", since this loads a settings projection from
    /// the user's profile, not from the document, and may not contain settings, if some were relying on defaults only.
    /// </remarks>
    public SettingsData GetActivePresetSettings()
    {
        if (_embeddedSettingsProvider == null)
        {
            return _defaultVisualSettings;
        }

        var activeId = _embeddedSettingsProvider.ActivePresetId;

        // If the document names no active preset, or that id has no readable data, the first
        // preset in name order is used instead.
        if (activeId == Guid.Empty || !_embeddedSettingsProvider.TryGetSettingsData(activeId, out _))
        {
            activeId = _embeddedSettingsProvider.AllMetadata.OrderBy(m => m.Name).Select(m => m.Id).FirstOrDefault();
        }

        // Guid.Empty at this point means the document holds no presets at all. A fresh preset is
        // made active in memory only, without being written.
        if (activeId == Guid.Empty)
        {
            ActivePreset = GenerateDefaultPreset();
            return GenerateDefaultSettingsData();
        }

        if (_embeddedSettingsProvider.TryGetSettingsData(activeId, out var data))
        {
            ActivePreset = new PresetReference(activeId, _embeddedSettingsProvider.PresetName(activeId));
            return data;
        }

        // Reached only when the chosen id still has no readable data. The defaults are returned
        // and ActivePreset keeps its previous value.
        _logger.LogError($"Could not load visual preset {activeId} from document.");
        return _defaultVisualSettings;
    }

    public bool TryGetPresetSettingsById(Guid id, out SettingsData presetSettings)
    {
        // Assumes a document is open, because the provider is used without a null check.
        return _embeddedSettingsProvider.TryGetSettingsData(id, out presetSettings);
    }

    private PresetReference GenerateDefaultPreset()
    {
        var presetNames = new HashSet<string>(_embeddedSettingsProvider.AllMetadata.Select(m => m.Name),
            StringComparer.InvariantCultureIgnoreCase);
        var name = NameHelper.GetNextValidIndexName(presetNames,
            Eltador.Localization.VisualSettings.Preset_Autogenerated_Name, " ");

        return new PresetReference(Guid.NewGuid(), name);
    }

    /// <remarks>
    /// WARNING: The following methods MUST NOT call "GetVisualSettings", since this loads a settings projection from
    /// the user's profile, not from the document, and may not contain settings, if some were relying on defaults only.
    /// </remarks>
    private SettingsData GenerateDefaultSettingsData()
    {
        // Seeds the first preset of an empty document from the user profile's visual settings, but
        // only if the profile owns at least one of those values.
        var profileProjection = SettingsProjector.CreateProjection(
            _userSettingsProvider.RetrieveUserProfileSettings(),
            SettingsGroups.Visual);

        // The user profile may hold only a few owned settings; fall back to the defaults if it holds none.
        if (profileProjection.OwnedValues.Any())
        {
            return profileProjection.SettingsData;
        }

        return _defaultVisualSettings;
    }

    public string GetNextValidPresetName(string name)
    {
        // Names are compared ignoring case, so for example "Dark" counts as taken when "dark"
        // exists. AllPresets includes the active preset even if it is not stored yet.
        return NameHelper.GetNextValidIndexName(new HashSet<string>(AllPresets.Select(m => m.Name), StringComparer.InvariantCultureIgnoreCase), name, " ");
    }
}
