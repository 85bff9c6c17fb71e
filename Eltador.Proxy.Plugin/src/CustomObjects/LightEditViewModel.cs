/*
 * Edits a Light custom object through a strategy object picked by the light's concrete type in
 * Initialize. Each strategy holds that light kind's editable settings and receives this view
 * model, so it can write a newly built light back into EditedObject. The base Initialize runs
 * first, then the switch replaces the strategy. Changing the strategy also raises
 * LightEditStrategyType, so bindings on the strategy's type stay in step with it.
 */
using System;
using Eltador.Cad.CustomObjects;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class LightEditViewModel : CustomObjectEditViewModelBase<Light>
    {
        private readonly IInteractionProvider _interactionProvider;
        private LightEditStrategy _lightEditStrategy;

        public LightEditViewModel(IInteractionProvider interactionProvider)
        {
            _interactionProvider = interactionProvider;
        }

        public LightEditStrategy LightEditStrategy
        {
            get => _lightEditStrategy;
            private set
            {
                // LightEditStrategyType has no setter of its own, so its change is raised here,
                // and only when SetProperty reports that the strategy actually changed.
                if (SetProperty(ref _lightEditStrategy, value))
                {
                    RaisePropertyChanged(nameof(LightEditStrategyType));
                }
            }
        }

        public Type LightEditStrategyType => LightEditStrategy?.GetType();

        public override void Initialize(Light customObject, bool canEnterEditTool)
        {
            base.Initialize(customObject, canEnterEditTool);

            switch (customObject)
            {
                case SphericalLight sphericalLight:
                    LightEditStrategy = new SphericalLightStrategy(this, sphericalLight);
                    break;
                case SpotLight spotLight:
                    // The spot and IES strategies also receive the interaction provider; the other
                    // strategies only need this view model and the light.
                    LightEditStrategy = new SpotLightStrategy(this, _interactionProvider, spotLight);
                    break;
                case IesLight iesLight:
                    LightEditStrategy = new IesLightEditStrategy(this, _interactionProvider, iesLight);
                    break;
                case LinearLight linearLight:
                    LightEditStrategy = new LinearLightStrategy(this, linearLight);
                    break;
                case RectangularLight rectangularLight:
                    LightEditStrategy = new RectangularLightStrategy(this, rectangularLight);
                    break;
                case DiskLight diskLight:
                    LightEditStrategy = new DiskLightStrategy(this, diskLight);
                    break;
                // The pattern `{ }` matches any non-null light not listed above, and such a light
                // is rejected; only a null customObject reaches default and clears the strategy.
                case { }:
                    throw new ArgumentOutOfRangeException(nameof(customObject));
                default:
                    LightEditStrategy = null;
                    break;
            }
        }
    }
}
