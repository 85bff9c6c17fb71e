namespace Eltador.Collaboration
{
	/// <summary>
	/// Describes an object capable of constructing a collaboration authenticator.
	/// </summary>
	public interface ICollaborationAuthenticatorFactory
	{
		/// <summary>
		/// Returns a <see cref="ICollaborationAuthenticator"/> for the current user issue source setting.
		/// </summary>
		ICollaborationAuthenticator CreateForCurrentConfiguration();

		/// <summary>
		/// Returns a <see cref="ICollaborationAuthenticator"/> for the given issue source.
		/// </summary>
		ICollaborationAuthenticator CreateForIssueSource(CollaborationIssuesSource source);
	}
}
