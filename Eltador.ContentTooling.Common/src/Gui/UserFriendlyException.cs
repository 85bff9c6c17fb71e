using System;

namespace Eltador.Gui
{
    /// <summary>
    /// An error whose message is written for the user (localized), so it can be shown as it is.
    /// </summary>
    public class UserFriendlyException : Exception
    {
        public UserFriendlyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
