using System;

namespace Eltador.Gui
{
	/// <summary>
	/// A message for the user that travels with an exception (in its Data), set where the failure
	/// is known and shown where it is caught.
	/// </summary>
	public static class ExceptionExtensions
	{
		private const string UserFriendlyMessageKey = "Eltador.UserFriendlyMessage";

		public static void SetUserFriendlyMessage(this Exception exception, string message)
		{
			exception.Data[UserFriendlyMessageKey] = message;
		}

		/// <summary>
		/// The message set on this exception or the nearest inner one, or null when none has one.
		/// </summary>
		public static string GetUserFriendlyMessage(this Exception exception)
		{
			for (var current = exception; current != null; current = current.InnerException)
			{
				if (current.Data[UserFriendlyMessageKey] is string message)
				{
					return message;
				}
			}

			return null;
		}
	}
}
