/*
 * Turns a pick result into either a notification or a placed sound. PlaceAsync only announces the
 * pick to PlacementChanged subscribers and uses just the logger. PlaceNamedAsync places a named
 * sound itself through the scheduler and placer.
 */
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class PlacementWorkflow : ExternalWorkflowBase
    {
        #region Attributes

        private readonly ITaskScheduler taskScheduler;

        private readonly SoundPlacer soundPlacer;

        private readonly Logger logger;

        #endregion Attributes

        #region Constructors

        public PlacementWorkflow(ITaskScheduler taskScheduler, SoundPlacer soundPlacer, Logger logger)
        {
            this.taskScheduler = taskScheduler;
            this.soundPlacer = soundPlacer;
            this.logger = logger;
        }

        #endregion Constructors

        #region Events

        public event ChangedHandler2<ContextArgs> PlacementChanged;

        #endregion Events

        #region Methods

        public async Task PlaceAsync(PickResult pickResult)
        {
            var args = new ContextArgs { Context = pickResult };
            // The pick result travels unchanged as args.Context; nothing is placed here, so
            // subscribers decide what happens next.
            await EventDispatcher.RaiseAsync<ContextArgs>(PlacementChanged, this, args, logger);
        }

        public async Task PlaceNamedAsync(PickResult pickResult, string soundName)
        {
            // The conversion runs before scheduling, so a pick result that cannot become a
            // PlacementPoint faults the returned task and nothing is scheduled.
            var placementPoint = (PlacementPoint)pickResult;
            // Document, position and level all come from the converted point; only the sound name
            // comes from the caller.
            await taskScheduler.RunAsync(() =>
                soundPlacer.PlaceSound(placementPoint.Document, placementPoint.Position, placementPoint.Level, soundName));
        }

        #endregion Methods
    }
}
