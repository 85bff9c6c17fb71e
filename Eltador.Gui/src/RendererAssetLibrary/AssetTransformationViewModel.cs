/*
 * Connects the rotation and scale fields to the interaction controller. Getters read the
 * controller's current values, and each setter builds a complete rotation and scale and sends it
 * through UpdateSelectedAssetTransformation. Weak property-changed handlers on the controller's
 * rotation and scale raise a change for every property, so all four fields refresh when either
 * value changes.
 */
using System.ComponentModel;
using Eltador.RendererAssetLibrary;
using GlmSharp;

namespace Eltador.Gui.RendererAssetLibrary
{
    /// <summary>
    /// The numeric rotation and scale fields of the placement panel: they show the transformation of the asset being
    /// transformed and send typed values to it. The scale is shown in percent.
    /// </summary>
    public class AssetTransformationViewModel : ObservableObject
    {
        private readonly RendererAssetInteractionController _controller;

        public AssetTransformationViewModel(RendererAssetInteractionController controller)
        {
            _controller = controller;
            // An empty property name notifies all properties at once, so a rotation change also
            // refreshes ScaleValue.
            PropertyChangedEventManager.AddHandler(_controller, (_, _) => RaisePropertyChanged(string.Empty), nameof(RendererAssetInteractionController.AssetRotation));
            PropertyChangedEventManager.AddHandler(_controller, (_, _) => RaisePropertyChanged(string.Empty), nameof(RendererAssetInteractionController.AssetScale));
        }

        public float XRotationValue
        {
            get => _controller.AssetRotation.x;
            // The other two axes and the scale are read back from the controller, so only the
            // typed axis changes.
            set => Update(new vec3(value, YRotationValue, ZRotationValue), ScaleValue);
        }

        public float YRotationValue
        {
            get => _controller.AssetRotation.y;
            set => Update(new vec3(XRotationValue, value, ZRotationValue), ScaleValue);
        }

        public float ZRotationValue
        {
            get => _controller.AssetRotation.z;
            set => Update(new vec3(XRotationValue, YRotationValue, value), ScaleValue);
        }

        public float ScaleValue
        {
            // The controller stores a factor, so a scale of 1.5 shows as 150.
            get => _controller.AssetScale * 100f;
            // Sends the controller's current rotation unchanged together with the new percentage.
            set => Update(_controller.AssetRotation, value);
        }

        private void Update(vec3 rotation, float scalePercent)
        {
            // Translation is passed through unchanged, and the scale is uniform: 150 percent
            // becomes vec3(1.5, 1.5, 1.5).
            _controller.UpdateSelectedAssetTransformation(_controller.AssetTranslation, rotation, new vec3(scalePercent / 100f));
        }
    }
}
