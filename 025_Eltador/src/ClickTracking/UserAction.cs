using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    /// <summary>
    /// One tracked action of the user; each kind of action is a class of its own with its details as data members.
    /// </summary>
    [DataContract]
    public abstract class UserAction
    {
        public abstract UserActionType ActionType { get; }
    }
}
