/*
 * Forwards sound source placement requests across a remote boundary. PlaceSoundSourceAsync writes
 * the file string under its method ID and awaits the call. The registered handler reads the string
 * and awaits the target's own PlaceSoundSourceAsync with it. Configure binds that single ID to the
 * handler.
 */
#pragma warning disable

using System;
using System.Diagnostics.CodeAnalysis;
using Eltador.Cad.Remote;
using System.Threading.Tasks;
using Eltador.Cad.Sounds;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteSoundSourcePlacementStrategy : RemoteProxy<ISoundSourcePlacementStrategy>, ISoundSourcePlacementStrategy
    {
        public async Task PlaceSoundSourceAsync (string file)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_SoundSourcePlacementStrategy_PlaceSoundSource)) {
                call.Request.Write (file);
                await call.CallAsync ();
            }
        }

        private static async Task OnPlaceSoundSourceAsync (ISoundSourcePlacementStrategy target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            // The single ReadString must match the single Write in the proxy method. Adding a
            // parameter means changing both sides in the same order.
            var file = request.ReadString ();
            await target.PlaceSoundSourceAsync (file);
        }

        public static void Configure (IRemoteLogicConfigurator logic)
        {
            // Registers the proxy with a factory and maps its one method ID to
            // OnPlaceSoundSourceAsync.
            logic.DefineType<ISoundSourcePlacementStrategy, RemoteSoundSourcePlacementStrategy>(false)
                .Factory ()
                .Method (MethodIds.Cad_SoundSourcePlacementStrategy_PlaceSoundSource, OnPlaceSoundSourceAsync);
        }
    }
}
