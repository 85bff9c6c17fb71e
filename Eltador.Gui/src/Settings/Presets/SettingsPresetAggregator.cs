/*
 * Keeps a sorted list of settings preset groups, one per writable document holding at least one
 * preset. Two triggers update the dictionary: changes to the document collection reconcile which
 * documents are present, and metadata change notifications from each document's embedded settings
 * provider refresh that document's group. Every change raises notifications for both exposed
 * collections, which are fresh snapshots built on each read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Eltador.EltadorSettings;
using Eltador.Gui.Grouping;
using Eltador.Gui.Settings.Providers;

namespace Eltador.Gui.Settings.Presets
{
	public class SettingsPresetAggregator : INotifyPropertyChanged
	{
		private readonly IDocumentsProvider _documentsProvider;
		private readonly IEmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
		private readonly SettingsPresetViewModelFactory _presetViewModelFactory;
		private readonly GroupViewSingleItem _defaultPresetEntry;
		/// <summary>
		/// Documents with no presets have no entry here, so each reconciliation tries to add them
		/// again.
		/// </summary>
		private readonly Dictionary<IEltadorDocumentInfo, GroupViewGroupItem> _settingsByDocument = new Dictionary<IEltadorDocumentInfo, GroupViewGroupItem>();

		public SettingsPresetAggregator(
			IDocumentsProvider documentsProvider,
			IEmbeddedSettingsProviderFactory embeddedSettingsProviderFactory,
			SettingsPresetViewModelFactory presetViewModelFactory)
		{
			_documentsProvider = documentsProvider;
			_embeddedSettingsProviderFactory = embeddedSettingsProviderFactory;
			_presetViewModelFactory = presetViewModelFactory;
			// Built once and reused, so SettingsPresetsWithDefault returns the same default
			// instance at index 0 on every read.
			_defaultPresetEntry = new GroupViewSingleItem()
			{
				Value = _presetViewModelFactory.CreateDefaultViewModel()
			};

			// Subscribes through the WPF weak event manager, so the document collection does not
			// keep this aggregator alive.
			CollectionChangedEventManager.AddHandler(_documentsProvider.AllDocuments, AllDocuments_OnCollectionChanged);

			// The active document is seeded by calling the metadata handler directly with its
			// provider as sender; UpdateAggregation below then skips that document if it already
			// got a group.
			var provider = _embeddedSettingsProviderFactory.CreateForDocument(_documentsProvider.ActiveDocument);
			ProviderOnMetadataChanged(provider, EventArgs.Empty);

			UpdateAggregation();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Each read builds a new snapshot ordered by Header, so a returned collection never
		/// reflects later changes.
		/// </summary>
		public IReadOnlyCollection<GroupViewGroupItem> SettingsPresets =>
			new ReadOnlyCollection<GroupViewGroupItem>(new List<GroupViewGroupItem>(_settingsByDocument.Values.OrderBy(groupItem => groupItem.Header)));

		public IReadOnlyCollection<GroupViewItem> SettingsPresetsWithDefault
		{
			get
			{
				var list =
					new List<GroupViewItem>(
						_settingsByDocument.Values.OrderBy(groupItem => groupItem.Header));
				list.Insert(0, _defaultPresetEntry);
				return new ReadOnlyCollection<GroupViewItem>(list);
			}
		}

		private void AllDocuments_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateAggregation();
		}

		private void UpdateAggregation()
		{
			var allDocuments = GetWritableDocuments();

			// Documents that disappeared or are no longer writable are removed before additions
			// are computed, so no document is added twice.
			var toBeRemoved = _settingsByDocument.Values.Select(groupItem => groupItem.Value).Except(allDocuments).ToList();
			foreach (IEltadorDocumentInfo documentInfo in toBeRemoved)
			{
				RemoveForDocumentSource(documentInfo);
			}
			// Writable documents without a group are added, including those skipped earlier for
			// having no presets.
			var toBeAdded = allDocuments.Except(_settingsByDocument.Values.Select(groupItem => (IEltadorDocumentInfo)groupItem.Value)).ToList();
			foreach (IEltadorDocumentInfo documentInfo in toBeAdded)
			{
				AddForDocumentSource(documentInfo);
			}

			RaiseSettingsPresetsChanged();
		}

		private List<IEltadorDocumentInfo> GetWritableDocuments()
		{
			return _documentsProvider.AllDocuments.Where(x => x.CanWrite).ToList();
		}

		/// <summary>
		/// Adds settings presets from given document source
		/// </summary>
		/// <param name="document">Document source</param>
		private void AddForDocumentSource(IEltadorDocumentInfo document)
		{
			if (!document.CanWrite)
			{
				return;
			}

			var embeddedSettings = _embeddedSettingsProviderFactory.CreateForDocument(document);
			// Removing the handler first means repeated calls for the same provider leave only one
			// subscription.
			PropertyChangedEventManager.RemoveHandler(embeddedSettings, ProviderOnMetadataChanged, "AllMetadata");
			PropertyChangedEventManager.AddHandler(embeddedSettings, ProviderOnMetadataChanged, "AllMetadata");

			var allViewItems = embeddedSettings.AllMetadata.OrderBy(metadata => metadata.Name).Select(metadata => ToViewItem(metadata, document)).ToList();
			// A document with no presets gets no group but stays subscribed, so its first new
			// preset later creates the group through UpdateForDocumentSource.
			if (allViewItems.Count < 1)
			{
				return;
			}

			var groupItem = new GroupViewGroupItem(document.Name)
			{
				Value = document,
				Items = new List<GroupViewSingleItem>(allViewItems)
			};
			_settingsByDocument.Add(document, groupItem);
		}

		private void RemoveForDocumentSource(IEltadorDocumentInfo document)
		{
			bool hadItemForDocument = _settingsByDocument.Remove(document);
		}

		private void ProviderOnMetadataChanged(object sender, EventArgs e)
		{
			// Senders that are not settings providers are ignored.
			var provider = sender as IEmbeddedSettingsProvider;
			if (provider != null)
			{
				UpdateForDocumentSource(provider.DocumentInfo);
			}
		}

		private void UpdateForDocumentSource(IEltadorDocumentInfo document)
		{
			GroupViewGroupItem groupItem;
			// A known document has its items replaced and its group dropped once empty; an unknown
			// document goes through AddForDocumentSource, which applies the writability and
			// non-empty checks.
			if (_settingsByDocument.TryGetValue(document, out groupItem))
			{
				var allViewItems =
                    _embeddedSettingsProviderFactory.CreateForDocument(document).AllMetadata.Select(metadata => ToViewItem(metadata, document)).ToList();

				groupItem.Items = allViewItems;
				if (groupItem.Items.Count < 1)
				{
					RemoveForDocumentSource(document);
				}
			}
			else
			{
				AddForDocumentSource(document);
			}

			RaiseSettingsPresetsChanged();
		}

		private GroupViewSingleItem ToViewItem(SettingsMetadata metadata, IEltadorDocumentInfo containingDocument)
		{
			return new GroupViewSingleItem()
            {
                Value = _presetViewModelFactory.CreateViewModel(new SettingsToLoad(containingDocument, metadata.Id), metadata.Name)
            };
        }

		private void RaiseSettingsPresetsChanged()
		{
			// Both properties come from the same dictionary, so both are announced on every
			// change.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SettingsPresets)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SettingsPresetsWithDefault)));
		}
	}
}
