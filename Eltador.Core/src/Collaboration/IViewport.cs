using GlmSharp;
using System;
using System.ComponentModel;

namespace Eltador.Collaboration
{
	/// <summary>
	/// Defines an object that represents a viewport definition and point of view in the context of a collaboration issue.
	/// </summary>
	public interface IViewport : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets a unique identifier for this viewport.
		/// </summary>
		int Id { get; }

		/// <summary>
		/// Gets a reference to the issue that owns this viewport.
		/// </summary>
		ICollaborationIssue Owner { get; }

		/// <summary>
		/// Gets or sets the camera position.
		/// </summary>
		vec3? Position { get; set; }

		/// <summary>
		/// Gets or sets the camera orientation.
		/// </summary>
		quat? CameraOrientation { get; set; }

		/// <summary>
		/// Gets or sets the camera position.
		/// </summary>
		vec3? CameraPosition { get; set; }

		/// <summary>
		/// Gets or sets the file of the image.
		/// </summary>
		[ResourceGuid]
		Guid Image { get; set; }
	}
}
