namespace Eltador.License.Dto
{
    /// <summary>
    /// The state of a licence for this client: whether it holds a seat, how many seats are used, the features it
    /// unlocks and the error that stands against it.
    /// </summary>
    public class LicenseStatus
    {
        public bool OccupiesSeat { get; set; }

        public int UsedSeatsCount { get; set; }

        public LicenseFeatureSet FeatureSet { get; set; }

        public LicenseError Error { get; set; }
    }
}
