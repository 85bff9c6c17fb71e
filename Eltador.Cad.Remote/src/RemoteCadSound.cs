/*
 * Mirrors a sound component across the remote boundary without callable methods. Configure
 * registers a factory that sends the auralization flag when the proxy is created, and an event
 * that carries placement requests between the sides. The event arguments pass a placement strategy
 * by reference, so RemoteSoundSourcePlacementStrategy is configured here as well.
 */
using Eltador.Cad.Sounds;
using Eltador.Remote;
using System;
using System.Threading.Tasks;

namespace Eltador.Cad.Remote
{
    public class RemoteCadSound : RemoteProxy<ICadSound>, ICadSound
    {
        public event EventHandler<SoundSourcePlacementRequestedEventArgs> SoundSourcePlacementRequested;
        /// <summary>
        /// Set once from the value written at initialization; nothing in this class refreshes it
        /// later.
        /// </summary>
        public bool IsAuralizationSupported { get; init; }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ICadSound, RemoteCadSound>()
                .Factory(MethodIds.Cad_Sound_Initialize,
                    (response, target) => response.Write(target.IsAuralizationSupported),
                    response =>
                    {
                        // This boolean is the only value the sending lambda above writes, so both
                        // lambdas must change together if more state is sent.
                        var isAuralizationSupported = response.ReadBoolean();

                        return Task.FromResult(new RemoteCadSound
                        {
                            IsAuralizationSupported = isAuralizationSupported,
                        });
                    }
                )
                .Event(MethodIds.Cad_Sound_SoundSourcePlacementRequested,
                    (target, handler) => target.SoundSourcePlacementRequested += handler,
                    (target, handler) => target.SoundSourcePlacementRequested -= handler,
                    target => target.SoundSourcePlacementRequested,
                    (request, args) => request.WriteReference(args.PlacementStrategy),
                    async request =>
                    {
                        // Only PlacementStrategy is written by the serializer above, so it is the
                        // only property restored on this side.
                        var placementStrategy = await request.ReadReferenceAsync<ISoundSourcePlacementStrategy>();

                        return new SoundSourcePlacementRequestedEventArgs()
                        {
                            PlacementStrategy = placementStrategy,
                        };
                    }
                )
                ;

            RemoteSoundSourcePlacementStrategy.Configure(logic);
        }
    }
}
