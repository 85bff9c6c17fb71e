/*
 * Lists input devices: KEYBOARD is value 0, GAMEPAD is 1.
 */
namespace Eltador.RendererApi
{
    public enum EltadorInputDevice
    {
        KEYBOARD,
        GAMEPAD
    }
}
