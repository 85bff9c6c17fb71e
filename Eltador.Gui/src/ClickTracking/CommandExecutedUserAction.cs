using System.Runtime.Serialization;
using Eltador.ClickTracking;

namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// A command was run. Its name is the given override, else the command's type name; legacy
    /// commands pass no command, only their name and whether they were switched on.
    /// </summary>
    [DataContract]
    public class CommandExecutedUserAction : UserAction
    {
        public CommandExecutedUserAction(object command, string nameOverride, bool? isActive = null)
        {
            Command = nameOverride ?? command?.GetType().Name;
            IsActive = isActive;
        }

        [DataMember]
        public string Command { get; private set; }

        [DataMember]
        public bool? IsActive { get; private set; }

        public override UserActionType ActionType => UserActionType.Command;
    }
}
