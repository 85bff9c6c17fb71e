using System.Runtime.Serialization;
using Eltador.ClickTracking;

namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// A click on a tracked UI element; <see cref="Path" /> names the element by its ids from the
    /// window down, as the click tracking builds it.
    /// </summary>
    [DataContract]
    public class ClickUserAction : UserAction
    {
        public ClickUserAction(string path)
        {
            Path = path;
        }

        [DataMember]
        public string Path { get; private set; }

        public override UserActionType ActionType => UserActionType.Click;
    }
}
