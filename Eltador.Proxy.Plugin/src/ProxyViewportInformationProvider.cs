/*
 * Stores a nullable viewport aspect ratio that callers set directly, with changes reported through
 * the base class's SetProperty.
 */
using Eltador.Common.Gui;
using Eltador.Core;

namespace Eltador.Proxy.Plugin
{
    public class ProxyViewportInformationProvider : ObservableObject, IViewportInformationProvider
    {
        private double? _aspectRatio;

        public double? AspectRatio
        {
            get => _aspectRatio;
            set => SetProperty(ref _aspectRatio, value);
        }
    }
}
