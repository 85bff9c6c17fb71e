using GlmSharp;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Provides the transformation applied to BIM Track issues of the active project.
	/// </summary>
	public interface IBimTrackIssueTransformationProvider
	{
		/// <summary>
		/// Matrix applied to issue coordinates of the active project.
		/// </summary>
		mat4 GetTransformationFromActiveProject();
	}
}
