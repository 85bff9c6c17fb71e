using System;

namespace Eltador.CustomAssetEditor
{
	/// <summary>
	/// Exception thrown when the project fails to lock (not enough permissions)
	/// </summary>
	public class ProjectLockException : ApplicationException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="innerException">Upstream exception</param>
		public ProjectLockException(Exception innerException) : base("Failed to acquire a lock on requested project.", innerException)
		{
		}
	}
}
