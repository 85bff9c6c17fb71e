namespace Eltador.Collaboration
{
	/// <summary>
	/// Describes where collaboration issues are stored.
	/// </summary>
	public enum CollaborationIssuesSource
	{
		/// <summary>
		/// The issues are embedded into the document.
		/// </summary>
		Embedded = 0,

		/// <summary>
		/// The issues are stored in BIM Track.
		/// </summary>
		BimTrack = 1
	}
}
