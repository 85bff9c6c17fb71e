/*
 * Maps a custom object record to the strategy that edits and draws it. Each supported type
 * resolves its strategy class from the Unity container, stores the record in the strategy's Data
 * property and returns it. Resolving through the container lets Unity fill dependency-marked
 * properties, such as the serializer the light strategies use when writing definitions.
 */
using System;
using Eltador.Cad.CustomObjects;
using Unity;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Single class to resolve custom strategies.
    /// </summary>
    public class CustomObjectStrategyFactory : ICustomObjectStrategyFactory
    {
        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomObjectStrategyFactory"/> class.
        /// </summary>
        /// <param name="container">Unity container to resolve the strategies.</param>
        public CustomObjectStrategyFactory(IUnityContainer container)
        {
            _container = container;
        }

        /// <inheritdoc/>
        public ICustomObjectStrategy CreateStrategy(CustomObject data)
        {
            // Type patterns are tested from top to bottom and the first match wins, so a record
            // that fits more than one case gets the earlier strategy. A null record matches no
            // type pattern and falls to the default branch.
            switch (data)
            {
                case SpotLight spotLight:
                    // The record is assigned after resolution, so the strategy's Data is unset
                    // until this line runs.
                    var spotLightStrategy = _container.Resolve<SpotLightStrategy>();
                    spotLightStrategy.Data = spotLight;

                    return spotLightStrategy;
                case IesLight iesLight:
                    var iesLightStrategy = _container.Resolve<IesLightStrategy>();
                    iesLightStrategy.Data = iesLight;

                    return iesLightStrategy;
                case LinearLight linearLight:
                    var linearLightStrategy = _container.Resolve<LinearLightStrategy>();
                    linearLightStrategy.Data = linearLight;

                    return linearLightStrategy;
                case RectangularLight rectangularLight:
                    var rectangularLightStrategy = _container.Resolve<RectangularLightStrategy>();
                    rectangularLightStrategy.Data = rectangularLight;

                    return rectangularLightStrategy;
                case DiskLight diskLight:
                    var diskLightStrategy = _container.Resolve<DiskLightStrategy>();
                    diskLightStrategy.Data = diskLight;

                    return diskLightStrategy;
                // Spherical lights are handled by the point light strategy, not by a strategy
                // named after them.
                case SphericalLight sphericalLight:
                    var pointLightStrategy = _container.Resolve<PointLightStrategy>();
                    pointLightStrategy.Data = sphericalLight;

                    return pointLightStrategy;
                case Sound sound:
                    var soundStrategy = _container.Resolve<SoundStrategy>();
                    soundStrategy.Data = sound;

                    return soundStrategy;
                // External documents get no strategy, and the edit tool treats a null strategy as
                // having no actions.
                case ExternalDocument _: return null;
                // Any other type, or null, throws with the record itself as the reported value.
                default: throw new ArgumentOutOfRangeException(nameof(data), data, null);
            }
        }
    }
}
