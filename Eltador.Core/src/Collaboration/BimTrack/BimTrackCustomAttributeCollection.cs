using System.Collections.ObjectModel;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// The custom attribute values of an issue, one per attribute of its project; observable so
	/// bound views update in place.
	/// </summary>
	public class BimTrackCustomAttributeCollection : ObservableCollection<BimTrackCustomAttributeValue>
	{
	}
}
