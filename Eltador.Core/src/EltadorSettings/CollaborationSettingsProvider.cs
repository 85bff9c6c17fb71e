/*
 * Exposes collaboration settings for the renderer's active document. The issue source comes from
 * settings embedded in the document, while username and BimTrack project come from the local
 * settings store. Refresh loads these values; it runs in the constructor when a document is
 * active, and again whenever the DocumentIssuesSource getter sees that the active document has
 * changed. The Username and BimTrackProject setters persist changed values to the local store
 * under the document's local-settings guid. They skip this during construction, so the initial
 * load is not written back.
 */
using System;
using Eltador.BimTrack.Integration;
using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings
{
    using Eltador.Collaboration;
    using Eltador.Renderer;

    public class CollaborationSettingsProvider : ObservableObject, ICollaborationSettingsProvider
    {
        /// <summary>
        /// Identifier under which the collaboration settings are embedded in the document.
        /// </summary>
        private static readonly Guid EmbeddedSettingsGuid = new Guid("{BCAF87FE-D3D2-4A42-A58F-4427E6AE762F}");

        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IEmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
        private readonly CollaborationLocalSettingsStore _localSettingsStore;
        private readonly ILogger _logger;
        /// <summary>
        /// Set as the last step of the constructor; until then the property setters do not write to
        /// the local store.
        /// </summary>
        private readonly bool _fullyConstructed;

        private SettingsData _documentSettings;
        private ICadDocument _currentDocument;
        private CollaborationIssuesSource _documentIssuesSource;
        private string _username;
        private BimTrackProjectId _bimTrackProject;

        public CollaborationIssuesSource DocumentIssuesSource
        {
            get
            {
                // Reloads everything when the active document differs from the one last loaded.
                VerifyDocumentSource();
                return _documentIssuesSource;
            }
            set => SetProperty(ref _documentIssuesSource, value);
        }

        public string Username
        {
            get => _username;
            set
            {
                if (SetProperty(ref _username, value) && _fullyConstructed)
                {
                    _localSettingsStore.Set(LocalSettingsGuid, _rendererActiveDocumentObserver.Source, new Setting.CollaborationUsername { Value = value });
                }
            }
        }

        public BimTrackProjectId BimTrackProject
        {
            get => _bimTrackProject;
            set
            {
                if (SetProperty(ref _bimTrackProject, value) && _fullyConstructed)
                {
                    _localSettingsStore.Set(LocalSettingsGuid, _rendererActiveDocumentObserver.Source, new Setting.BimTrackProjectId { Value = value });
                }
            }
        }

        /// <summary>
        /// Relies on Refresh having set _documentSettings. When no guid is stored, a new one is
        /// created and put into the in-memory settings, so later reads get the same guid.
        /// </summary>
        private Guid LocalSettingsGuid
        {
            get
            {
                if (_documentSettings.TryGetValue(out Setting.CollaborationLocalSettingsGuid guidSetting))
                {
                    return guidSetting.Value;
                }

                var guid = Guid.NewGuid();
                _documentSettings.Set(new Setting.CollaborationLocalSettingsGuid { Value = guid });
                return guid;
            }
        }

        public CollaborationSettingsProvider(IRendererActiveDocumentObserver rendererActiveDocumentObserver, IEmbeddedSettingsProviderFactory documentSettingsProviderFactory, CollaborationLocalSettingsStore localSettingsStore, ILogger logger)
        {
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _embeddedSettingsProviderFactory = documentSettingsProviderFactory;
            _localSettingsStore = localSettingsStore;
            _logger = logger;

            // Errors during the initial load are logged instead of thrown, so the provider is
            // still built and marked fully constructed.
            try
            {
                if (_rendererActiveDocumentObserver.Source != null) 
                {
                    Refresh();
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }

            _fullyConstructed = true;
        }

        private void Refresh()
        {
            // With no active document, the error says whether a previously loaded document was
            // closed or no document was ever loaded.
            if (_rendererActiveDocumentObserver.Source == null)
            {
                if (_currentDocument != null)
                {
                    throw new DocumentClosedException(_currentDocument);
                }

                throw new InvalidOperationException("Can't create collaboration settings without a source document.");
            }

            _currentDocument = _rendererActiveDocumentObserver.Source;
            // Falls back to an empty settings object when the document has nothing embedded under
            // this guid.
            if (!_embeddedSettingsProviderFactory.CreateForDocument(_currentDocument)
                .TryGetSettingsData(EmbeddedSettingsGuid, out _documentSettings))
            {
                _documentSettings = new SettingsData();
            }

            DocumentIssuesSource = _documentSettings.TryGetValue(out Setting.CollaborationIssuesSource collaborationSetting)
                ? collaborationSetting.Value
                : new Setting.CollaborationIssuesSource().DefaultValue;

            // Goes through the setters so change notifications fire. The first LocalSettingsGuid
            // read may create the guid, and the second reuses it.
            Username = _localSettingsStore.Get<Setting.CollaborationUsername>(LocalSettingsGuid, _currentDocument).Value;
            BimTrackProject = _localSettingsStore.Get<Setting.BimTrackProjectId>(LocalSettingsGuid, _currentDocument).Value;
        }

        private void VerifyDocumentSource()
        {
            if (_currentDocument != _rendererActiveDocumentObserver.Source)
            {
                Refresh();
            }
        }
    }
}
