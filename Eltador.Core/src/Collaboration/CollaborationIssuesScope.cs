namespace Eltador.Collaboration
{
	/// <summary>
	/// Describes which collaboration issues are included.
	/// </summary>
	public enum CollaborationIssuesScope
	{
		/// <summary>
		/// Default is 0, so an unset value means the default scope rather than all issues.
		/// </summary>
		Default = 0,
		All = 1
	}
}
