using System;

using Eltador.License.Dto;


namespace Eltador.Gui.Settings.Account
{
	/// <summary>An exception which is thrown when a license error occurs.</summary>
	public class LicenseErrorException : Exception
	{
		public LicenseError Error { get; }


		/// <summary>
		/// The message is the enum name, so callers match on Error, not on the text.
		/// </summary>
		public LicenseErrorException(LicenseError error) : base(error.ToString())
		{
			this.Error = error;
		}
	}
}
