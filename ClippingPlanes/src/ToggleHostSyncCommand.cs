using System.Linq;

namespace ClippingPlanes
{
    /// <summary>
    /// Command for toggling the sync from the host application to Eltador
    /// </summary>
    public class ToggleHostSyncCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// The private instance of SyncSettings used by this command. All interactions with this field are done automatically via the constructor dependency injection pattern.
        /// </summary>
        private readonly SyncSettings syncSettings;

        /// <summary>
        /// Plugin instance of ToggleHostSyncCommand
        /// </summary>
        public ToggleHostSyncCommand(SyncSettings settings)
        {
            syncSettings = settings;
        }

        public override string EnglishName => Strings.Get(3339);

        /// <summary>
        /// Flips the current state; the message printed afterwards reports the new state, not the
        /// old one.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The state is inverted on every run, so running the command twice returns the setting
            // to where it started.
            syncSettings.SyncHostAppToEltador = !syncSettings.SyncHostAppToEltador;

            Rhino.RhinoApp.WriteLine(
                Strings.Get(3418) + 
                (syncSettings.SyncHostAppToEltador ? Strings.Get(3492) : Strings.Get(3475)) + 
                Strings.Get(3507));

            return Rhino.Commands.Result.Success;
        }
    }
}
