using System;

namespace Eltador.License
{
	/// <summary>
	/// Thrown when content features are used without a seat or a valid trial.
	/// </summary>
	[Serializable]
	public class InactiveLicenseException : Exception
	{
	}
}
