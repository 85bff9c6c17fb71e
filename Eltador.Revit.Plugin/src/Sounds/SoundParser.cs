/*
 * Reads the sound settings of a Revit element from its parameter map into an ExportedSound. It
 * returns null when no sound-file parameter exists. Otherwise it resolves the relative sound path
 * against the document's own path through the file locator. Volume and the two distances are
 * filled from their parameters, and each falls back to a default when its parameter is missing or
 * out of range.
 */
namespace Eltador.Revit.Plugin.Sounds
{
    public class SoundParser
    {
        private const string SoundFile = "Soundfile";
        private const string Volume = "Volume";
        private const string FullVolumeDistance = "Full Volume Distance";
        private const string ZeroVolumeDistance = "Zero Volume Distance";
        private readonly Eltador.Revit.Plugin.RenderingSync.IFileLocator _fileLocator;

        public SoundParser(Eltador.Revit.Plugin.RenderingSync.IFileLocator fileLocator)
        {
            _fileLocator = fileLocator;
        }

        public Cad.ExportedWorld.ExportedSound ParseSound(
            Autodesk.Revit.DB.Document document,
            Autodesk.Revit.DB.ParameterMap parameters
        )
        {
            // Local functions capture parameters, so each looks up its own entry without needing
            // it passed in.
            double GetVolume()
            {
                if (parameters.Contains(Volume))
                {
                    // The integer volume is capped and falls back to a default: 150 gives 100.0,
                    // 42 gives 42.0, and 0 or any negative value gives the default 90.0. A missing
                    // parameter also gives 90.0.
                    var volume = parameters[Volume].AsInteger();
                    if (volume > 100)
                    {
                        return 100.0;
                    }
                    else if (volume > 0)
                    {
                        return volume;
                    }
                }
                return 90.0; // Default
            }

            double GetDistanceAtFullVolume()
            {
                if (parameters.Contains(FullVolumeDistance))
                {
                    var distance = parameters[FullVolumeDistance].AsDouble();

                    // Zero, negative or near-zero distances count as unset. For example 0.0 falls
                    // back to 1.0 here and to 20.0 in GetDistanceAtZeroVolume. The two distances
                    // are checked independently of each other.
                    if (distance > float.Epsilon)
                    {
                        return distance;
                    }
                }
                return 1.0; // Default
            }

            double GetDistanceAtZeroVolume()
            {
                if (parameters.Contains(ZeroVolumeDistance))
                {
                    var distance = parameters[ZeroVolumeDistance].AsDouble();

                    if (distance > float.Epsilon)
                    {
                        return distance;
                    }
                }
                return 20.0; // Default
            }

            if (!parameters.Contains(SoundFile))
            {
                return null;
            }

            var relativePath = parameters[SoundFile].AsString();

            // Only the out value is used as the sound file; the method's return value is not read.
            _fileLocator.Search(relativePath, document.PathName, out var aasFile);

            return new Cad.ExportedWorld.ExportedSound
            {
                SoundFile = aasFile,
                Volume = GetVolume(),
                DistanceAtFullVolume = GetDistanceAtFullVolume(),
                DistanceAtZeroVolume = GetDistanceAtZeroVolume()
            };
        }
    }
}
