/*
 * Exposes seven read-only feature and button availability flags. Because the interface extends
 * INotifyPropertyChanged, bindings can refresh when one of them changes.
 */
using System.ComponentModel;

namespace Eltador.License
{
    public interface ILicenseLogic
        : INotifyPropertyChanged
    {
        bool IsFeatureExeExportAvailable { get; }

        bool IsFeatureScreenshotAvailable { get; }

        bool IsBuyEltadorButtonVisible { get; }

        bool IsFeatureVideoAvailable { get; }

        bool IsFeaturePanoramaAvailable { get; }

        bool IsFeatureWebStandaloneAvailable { get; }

        bool IsFeatureStartEltadorAvailable { get; }
    }
}
