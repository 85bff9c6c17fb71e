using System.ComponentModel;

namespace Eltador
{
	/// <summary>
	/// Provides access to information about the current viewport.
	/// </summary>
	public interface IViewportInformationProvider : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the aspect ratio of the current viewport.
		/// </summary>
		/// <remarks>only fires changed-event if its value really changed - so its safe to ignore redundant firings as well as checking "is really different"</remarks>
		double? AspectRatio { get; }
	}
}
