/*
 * Records a change to one setting as a serializable user action: it stores the setting name and
 * value as strings, and ActionType always reports Setting.
 */
using Eltador.ClickTracking;
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    [DataContract]
    public class SettingChangedUserAction : UserAction
    {
        public override UserActionType ActionType => UserActionType.Setting;

        [DataMember]
        public string Setting { get; private set; }

        [DataMember]
        public string Value { get; private set; }

        public SettingChangedUserAction(string setting, string value)
        {
            Setting = setting;
            Value = value;
        }
    }
}
