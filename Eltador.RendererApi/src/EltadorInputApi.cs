/*
 * Forwards mouse, wheel, keyboard and character input to the native renderer instance. Each method
 * unpacks GlmSharp vectors into separate x and y arguments and casts keys and buttons to ushort.
 * Every pointer event also passes the current state of all three mouse buttons. The native result
 * is then reported through HandleResult and returned. No state is kept between calls, so the
 * native side receives events in whatever order the caller sends them.
 */
using GlmSharp;

namespace Eltador.RendererApi
{
    internal class EltadorInputApi : IEltadorInputApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorInputApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        /// <summary>
        /// position goes as two ints and both points as float pairs. eventWithinWindow is forwarded
        /// only by this method.
        /// </summary>
        public EltadorResult AddMouseDelta(ivec2 position, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint, bool eventWithinWindow)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_AddMouseDelta(
                _eltadorHandle.Instance,
                position.x,
                position.y,
                leftMousePressed,
                rightMousePressed,
                middleMousePressed,
                normalisedPoint.x,
                normalisedPoint.y,
                absolutePoint.x,
                absolutePoint.y,
                eventWithinWindow);
            _eltadorHandle.HandleResult(result, nameof(AddMouseDelta));

            return result;
        }

        public EltadorResult AddWheelDelta(int wheelDelta, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint)
        {
            // The wheel delta goes as a single int, and unlike AddMouseDelta there is no window
            // flag.
            EltadorResult result = _eltadorHandle.Api.Eltador_AddWheelDelta(
                _eltadorHandle.Instance,
                wheelDelta,
                leftMousePressed,
                rightMousePressed,
                middleMousePressed,
                normalisedPoint.x,
                normalisedPoint.y,
                absolutePoint.x,
                absolutePoint.y);
            _eltadorHandle.HandleResult(result, nameof(AddWheelDelta));
            return result;
        }

        public EltadorResult HandleKeyDown(KeyScancode key)
        {
            // Key down uses the native Eltador_HandleKeyDownSeparate entry point, while key up
            // uses Eltador_HandleKeyUp. The scancode must fit in a ushort, because the unchecked
            // cast drops any higher bits.
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleKeyDownSeparate(_eltadorHandle.Instance, (ushort)key);
            _eltadorHandle.HandleResult(result, nameof(HandleKeyDown));
            return result;
        }

        public EltadorResult HandleKeyUp(KeyScancode key)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleKeyUp(_eltadorHandle.Instance, (ushort)key);
            _eltadorHandle.HandleResult(result, nameof(HandleKeyUp));
            return result;
        }
        public EltadorResult HandleCharacter(char character)
        {
            // One UTF-16 code unit is forwarded per call.
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleCharacter(_eltadorHandle.Instance, character);
            _eltadorHandle.HandleResult(result, nameof(HandleCharacter));
            return result;
        }

        public EltadorResult HandleMouseClick(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint)
        {
            // The clicked button is sent as a ushort next to the pressed state of all three
            // buttons.
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleMouseClick(
                _eltadorHandle.Instance,
                (ushort)button,
                leftMousePressed,
                rightMousePressed,
                middleMousePressed,
                normalisedPoint.x,
                normalisedPoint.y,
                absolutePoint.x,
                absolutePoint.y);
            _eltadorHandle.HandleResult(result, nameof(HandleMouseClick));
            return result;
        }

        public EltadorResult HandleMouseDoubleclick(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint)
        {
            // Same argument layout as HandleMouseClick, sent to the native double-click entry
            // point.
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleMouseDoubleclick(
                _eltadorHandle.Instance,
                (ushort)button,
                leftMousePressed,
                rightMousePressed,
                middleMousePressed,
                normalisedPoint.x,
                normalisedPoint.y,
                absolutePoint.x,
                absolutePoint.y);
            _eltadorHandle.HandleResult(result, nameof(HandleMouseDoubleclick));
            return result;
        }

        public EltadorResult HandleMouseDown(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint)
        {
            // Same layout again for a button going down.
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleMouseDown(
                _eltadorHandle.Instance,
                (ushort)button,
                leftMousePressed,
                rightMousePressed,
                middleMousePressed,
                normalisedPoint.x,
                normalisedPoint.y,
                absolutePoint.x,
                absolutePoint.y);
            _eltadorHandle.HandleResult(result, nameof(HandleMouseDown));
            return result;
        }

        public EltadorResult HandleMouseRelease(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint)
        {
            // Same layout for a button release. The flags describe the button state the caller
            // passes in.
            EltadorResult result = _eltadorHandle.Api.Eltador_HandleMouseRelease(
                _eltadorHandle.Instance,
                (ushort)button,
                leftMousePressed,
                rightMousePressed,
                middleMousePressed,
                normalisedPoint.x,
                normalisedPoint.y,
                absolutePoint.x,
                absolutePoint.y);
            _eltadorHandle.HandleResult(result, nameof(HandleMouseRelease));
            return result;
        }
    }
}
