namespace ClippingPlanes
{
    /// <summary>
    /// Command for toggling live updates of Eltador data
    /// </summary>
    public class ToggleLiveUpdatesCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// The private instance of LiveUpdateSettings used by this command. All interactions with this field are done automatically via the constructor dependency injection pattern.
        /// </summary>
        private readonly LiveUpdateSettings liveUpdateSettings;

        /// <summary>
        /// Plugin instance of ToggleLiveUpdatesCommand.
        /// </summary>
        public ToggleLiveUpdatesCommand(LiveUpdateSettings settings)
        {
            liveUpdateSettings = settings;
        }


        public override string EnglishName => Strings.Get(3510);

        /// <summary>
        /// Each run inverts the flag, and the message that follows is built after the flip, so it
        /// shows the resulting state.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            liveUpdateSettings.LiveUpdatesEnabled = !liveUpdateSettings.LiveUpdatesEnabled;
            Rhino.RhinoApp.WriteLine(Strings.Get(3591) + (liveUpdateSettings.LiveUpdatesEnabled ? Strings.Get(3492) : Strings.Get(3475)) + Strings.Get(3507));

            return Rhino.Commands.Result.Success;
        }
    }
}
