/*
 * Supplies an IAssetService with no placement strategies, and never raises its Started or Updated
 * events.
 */
namespace MaterialConversion
{
    public class PlacementProvider : IAssetService
    {
        public PlacementStrategy[] PlacementStrategies
        {
            // Each read builds a new empty array.
            get { return new PlacementStrategy[0]; }
        }

        public event ChangeHandler Started;

        public event ChangeHandler2<PlacementInfo> Updated;
    }
}
