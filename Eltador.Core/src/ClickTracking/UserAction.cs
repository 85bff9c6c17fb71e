using System;
using System.Collections.Generic;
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

        /// <summary>
        /// When the action happened; reports list actions in this order.
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; private set; } = DateTime.Now;

        public static IComparer<UserAction> TimestampComparer { get; } =
            Comparer<UserAction>.Create((x, y) => x.Timestamp.CompareTo(y.Timestamp));
    }
}
