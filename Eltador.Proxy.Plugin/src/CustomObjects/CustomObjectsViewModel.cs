/*
 * Drives the custom objects window. Its create commands build an object and pass it to the CAD
 * side for placement: lights come from the defaults, while sounds and external documents come from
 * a file choice. When the CAD selection changes, it initialises the matching editor and enables
 * only that editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Eltador.Auralization;
using Eltador.Cad.CustomObjects;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.License;
using Eltador.Localization;
using Eltador.Logging;
using Unity;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public class CustomObjectsViewModel : ObservableObject, IInteractionClient
	{
		private readonly IEltadorLicense _eltadorLicense;
		private readonly IInteractionProvider _interactionProvider;
		private readonly ICadCustomObjects _customObjects;
		private readonly SoundFileSelector _soundFileSelector;
		private readonly ExternalDocumentSelector _externalDocumentSelector;
		private readonly ILogger _logger;
		/// <summary>
		/// The explicit implementation exposes the provider to IInteractionClient consumers without
		/// adding a public property.
		/// </summary>
		IInteractionProvider IInteractionClient.InteractionProvider => _interactionProvider;

		public CustomObjectsViewModel(LightEditViewModel lightEditViewModel,
			SoundEditViewModel soundEditViewModel,
			IEltadorLicense eltadorLicense,
			ExternalDocumentEditViewModel externalDocumentEditViewModel,
			IInteractionProvider interactionProvider,
			ICadCustomObjects customObjects,
			SoundFileSelector soundFileSelector,
			ExternalDocumentSelector externalDocumentSelector,
			ILogger logger)
		{
			LightEditViewModel = lightEditViewModel;
			SoundEditViewModel = soundEditViewModel;
			ExternalDocumentEditViewModel = externalDocumentEditViewModel;
			_eltadorLicense = eltadorLicense;
			_interactionProvider = interactionProvider;
			_customObjects = customObjects;
			_soundFileSelector = soundFileSelector;
			_externalDocumentSelector = externalDocumentSelector;
			_logger = logger;
			// WeakEventManager holds this handler weakly, so the subscription on customObjects
			// does not keep this view model alive.
			WeakEventManager<ICadCustomObjects, SelectedObjectChangedEventArgs>.AddHandler(
				customObjects, nameof(ICadCustomObjects.SelectedObjectChanged), OnSelectedObjectChanged);

			// Each command gets a factory, and the defaults build a new instance on every read, so
			// each click places its own object.
			CreateSphericalLightCommand = CreateRelayCommand(() => CustomObjectDefaults.SphericalLight);
			CreateSpotLightCommand = CreateRelayCommand(() => CustomObjectDefaults.SpotLight);
			CreateLinearLightCommand = CreateRelayCommand(() => CustomObjectDefaults.LinearLight);
			CreateRectangularLightCommand = CreateRelayCommand(() => CustomObjectDefaults.RectangularLight);
			CreateDiskLightCommand = CreateRelayCommand(() => CustomObjectDefaults.DiskLight);
			CreateSoundCommand = CreateRelayCommand(CreateSound);
			CreateExternalDocumentCommand = CreateRelayCommand(CreateExternalDocument);
		}

		private RelayCommand CreateRelayCommand(Func<CustomObject> objectFactory)
		{
			// The factory runs only when the command executes. Its result goes straight to
			// PlaceNewObjectAsync, including null from a cancelled sound or document choice, and
			// the command does not wait for the returned task. CanExecute is always true.
			return new RelayCommand(obj => _customObjects.PlaceNewObjectAsync(objectFactory()), obj => true);
		}

		private CustomObject CreateSound()
		{
			string fileName = _soundFileSelector.ShowOpenSoundFileDialog();
			// A null or empty file name makes this return null instead of a Sound.
			if (!string.IsNullOrEmpty(fileName))
			{
				// `with` copies the default sound and replaces only the file path, so volume 100
				// and the 20 and 1 distances are kept.
				return CustomObjectDefaults.Sound with { SoundFilepath = fileName };
			}

			return null;
		}

		private CustomObject CreateExternalDocument()
		{
			// The selector returns false when no file was chosen or the chosen file does not
			// exist. In that case no document is created.
			bool result = _externalDocumentSelector.TrySelectExternalDocumentFile(out string filepath);
			if (!result)
			{
				return null;
			}

			return new ExternalDocument { Filepath = filepath };
		}

		private void OnSelectedObjectChanged(object sender, SelectedObjectChangedEventArgs e)
		{
			var customObject = e.CustomObjectData;
			// Light is matched as a base type, so every light kind goes to the one light editor. A
			// null selection initialises nothing, and any other object type throws.
			switch (customObject)
			{
				case Light light:
					LightEditViewModel.Initialize(light, e.CanActivateEditTool);
					break;
				case Sound sound:
					SoundEditViewModel.Initialize(sound, e.CanActivateEditTool);
					break;
				case ExternalDocument externalDocument:
					ExternalDocumentEditViewModel.Initialize(externalDocument, e.CanActivateEditTool);
					break;
				case null:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(e), "Invalid property CustomObjectData");
			}

			// These run after the switch, so an editor is initialised before it is enabled. At
			// most one editor ends up enabled, and none when the selection is null.
			LightEditViewModel.IsViewModelEnabled = customObject is Light;
			SoundEditViewModel.IsViewModelEnabled = customObject is Sound;
			ExternalDocumentEditViewModel.IsViewModelEnabled = customObject is ExternalDocument;
		}

		public LightEditViewModel LightEditViewModel { get; }

		public SoundEditViewModel SoundEditViewModel { get; }

		public ExternalDocumentEditViewModel ExternalDocumentEditViewModel { get; }

		public ICommand CreateSphericalLightCommand { get; }

		public ICommand CreateSpotLightCommand { get; }

		public ICommand CreateLinearLightCommand { get; }

		public ICommand CreateRectangularLightCommand { get; }

		public ICommand CreateDiskLightCommand { get; }

		public ICommand CreateSoundCommand { get; }

		public ICommand CreateExternalDocumentCommand { get; }
	}
}
