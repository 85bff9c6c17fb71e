/*
 * Reads sound settings from an element's parameters into an ExportedSound, or returns null when
 * there is no sound file parameter. The file name is resolved through the file locator against the
 * document's path. Volume and distances fall back to ExportedSound.Default when missing or out of
 * range.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.ExtensionMethods;

namespace Eltador.Revit.Plugin.Export
{
    public class SoundParser
    {
        private const string SoundFile = "Soundfile";
        private const string Volume = "Volume";
        private const string FullVolumeDistance = "Full Volume Distance";
        private const string ZeroVolumeDistance = "Zero Volume Distance";

        private readonly IFileLocator _fileLocator;

        public SoundParser(IFileLocator fileLocator)
        {
            _fileLocator = fileLocator;
        }

        public ExportedSound ParseSound(Document document, ParameterMap parameters)
        {
            // Volume is capped at 100, and zero, negative or missing values use the default, so
            // 150 gives 100 while 0 gives the default.
            double GetVolume()
            {
                if (parameters.Contains(Volume))
                {
                    int volume = parameters[Volume].AsInteger();
                    if (volume > 100)
                        return 100;
                    else if (volume > 0)
                        return volume;
                }
                return ExportedSound.Default.Volume;
            }

            double GetDistanceAtFullVolume()
            {
                if (parameters.Contains(FullVolumeDistance))
                {
                    double fullVolumeDistance = parameters[FullVolumeDistance].AsDouble();
                    // Distances must exceed float.Epsilon; 0 or negative values fall back to the
                    // default, as they do for the zero-volume distance.
                    if (fullVolumeDistance > float.Epsilon)
                        return fullVolumeDistance;
                }
                return ExportedSound.Default.DistanceAtFullVolume;
            }

            double GetDistanceAtZeroVolume()
            {
                if (parameters.Contains(ZeroVolumeDistance))
                {
                    double zeroVolumeDistance = parameters[ZeroVolumeDistance].AsDouble();
                    if (zeroVolumeDistance > float.Epsilon)
                        return zeroVolumeDistance;
                }
                return ExportedSound.Default.DistanceAtZeroVolume;
            }

            if (!parameters.Contains(SoundFile))
                return null;

            // Search resolves the parameter's file name against the document's path and yields the
            // result in soundFile.
            _fileLocator.Search(parameters[SoundFile].AsString(), document.PathName, out string soundFile);
            return new ExportedSound
            {
                SoundFile = soundFile,
                Volume = GetVolume(),
                DistanceAtFullVolume = GetDistanceAtFullVolume(),
                DistanceAtZeroVolume = GetDistanceAtZeroVolume()
            };
        }
    }
}
