/*
 * Serializable user action recording an input device change, tagged InputDeviceChange and carrying
 * the EltadorInputDevice value passed to the constructor.
 */
using System.Runtime.Serialization;
using Eltador.RendererApi;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class InputDeviceChangeUserAction : UserAction
    {
        public override UserActionType ActionType => UserActionType.InputDeviceChange;
        
        [DataMember]
        public EltadorInputDevice Device { get; private set; }

        public InputDeviceChangeUserAction(EltadorInputDevice device)
        {
            Device = device;
        }
    }
}
