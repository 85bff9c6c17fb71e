using System;
using System.Threading.Tasks;
using Eltador.Cad.Sounds;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents the Revit sound support.
    /// </summary>
    public class RevitSound : ICadSound
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitSound"/> class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/>.</param>
        public RevitSound(ILogger logger)
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public event EventHandler<SoundSourcePlacementRequestedEventArgs> SoundSourcePlacementRequested;

        /// <inheritdoc />
        public async Task RequestSoundSourcePlacementAsync(ISoundSourcePlacementStrategy placementStrategy)
        {
            var args = new SoundSourcePlacementRequestedEventArgs { PlacementStrategy = placementStrategy };

            // Handler exceptions are logged rather than passed on to the caller.
            await SoundSourcePlacementRequested.InvokeAndCatchAsync(this, args, _logger);
        }

        /// <inheritdoc />
        public bool IsAuralizationSupported => true;
    }
}
