/*
 * Edits a light that may use an IES profile. Toggling UseIesProfile on loads a profile file and
 * replaces the edited light with an IesLight. Toggling it off replaces that light with a default
 * spot light that keeps the current intensity. For an IES light, intensity changes rebuild the
 * IesLight and keep its loaded file bytes.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;
using Eltador.Gui;
using Eltador.Localization;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class IesLightEditStrategy : LightEditStrategy
    {
        private readonly IInteractionProvider _interactionProvider;
        private string _iesProfileFullPath;

        public ICommand LoadIesFileCommand { get; }

        public IesLightEditStrategy(LightEditViewModel lightEditViewModel,
            IInteractionProvider interactionProvider,
            Light light)
            : base(lightEditViewModel)
        {
			_interactionProvider = interactionProvider;
            LoadIesFileCommand = new RelayCommand(_ => LoadIesFile(), _ => true);
			// This handler is attached before ActiveValue is set below. Setting it to true
			// therefore runs UpdateIesProfile, which loads a file only if EditedObject is not
			// already an IesLight.
			UseIesProfile.PropertyChanged += (sender, args) => UpdateIesProfile();

			if (light is IesLight ies)
			{
				IesProfileFullPath = ies.FilenameHint;
				UseIesProfile.ActiveValue = true;
				LuminousIntensity.ActiveValue = ies.LuminousIntensity;
				// The intensity handler is attached only for IES lights, because UpdateLightData
				// casts EditedObject to IesLight.
				LuminousIntensity.PropertyChanged += (sender, args) => UpdateLightData();
			}
        }

        private static readonly string IesFileFilter = $"{SketchUp.LightEdit_Profile_Name}|*.ies";

		public ICurrentSingleSetting<double> LuminousIntensity { get; } = new DummySetting<double>();

		public ICurrentSingleSetting<bool> UseIesProfile { get; } = new DummySetting<bool>();

		public string IesProfileFullPath
		{
			get => _iesProfileFullPath;
			set => SetProperty(ref _iesProfileFullPath, value);
		}

		private void UpdateIesProfile()
		{
			bool lightIsIesLight = LightEditViewModel.EditedObject is IesLight;
			if (UseIesProfile.ActiveValue)
			{
				if (!lightIsIesLight)
				{
					LoadIesFile();
				}
			}
			else
			{
				if (lightIsIesLight)
				{
					SwitchToSpot();
				}
			}
		}

		private void UpdateLightData()
		{
			// The file bytes already loaded are carried over, since only the intensity and name
			// hint change here. The cast throws if EditedObject is not an IesLight.
			var iesFileContent = ((IesLight)LightEditViewModel.EditedObject).IesFileContent;
			LightEditViewModel.EditedObject = new IesLight
			{
				LuminousIntensity = LuminousIntensity.ActiveValue,
				FilenameHint = IesProfileFullPath,
				IesFileContent = iesFileContent
			};
		}

		private void LoadIesFile()
		{
			string fileName = _interactionProvider.RequestFileReadPath(IesFileFilter, "", "");
			if (!string.IsNullOrEmpty(fileName))
			{
				// The whole profile file is read into memory, and any IO error from
				// File.ReadAllBytes propagates.
				byte[] iesFileContent = File.ReadAllBytes(fileName);
				LightEditViewModel.EditedObject = new IesLight
				{
					LuminousIntensity = LuminousIntensity.ActiveValue,
					IesFileContent = iesFileContent,
					FilenameHint = fileName
				};
				IesProfileFullPath = fileName;
			}

			// This resynchronises the toggle with the actual light. If the dialog was cancelled
			// and the light is not an IesLight, the toggle returns to false, and UpdateIesProfile
			// then finds nothing to switch.
			UseIesProfile.ActiveValue = LightEditViewModel.EditedObject is IesLight;
		}

		private void SwitchToSpot()
		{
			// Turning the profile off drops the file data, keeps the current intensity and takes
			// the rest, including the 60-degree beam, from the default spot light.
			LightEditViewModel.EditedObject = CustomObjectDefaults.SpotLight with
			{
				LuminousIntensity = LuminousIntensity.ActiveValue,
			};
		}
	}
}
