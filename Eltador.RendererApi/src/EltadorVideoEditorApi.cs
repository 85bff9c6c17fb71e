/*
 * Wraps the native video-editor entry points of one renderer instance. Each method forwards to the
 * matching function on the shared handle's Api, passing the handle's Instance. It then passes the
 * returned code to HandleResult, tagged with its own method name, and returns that code unchanged.
 * The handle comes from the constructor and is never replaced or disposed here. Keyframes are
 * addressed by integer index. The two callback registrations pin the delegate and hand the pin
 * back to the caller as a disposable.
 */
using System;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    /// <remarks>
    /// <see cref="IEltadorVideoEditorApi"/> does not own the Eltador handle, hence it does not implement a <see cref="Dispose(bool)"/> method.
    /// </remarks>

    internal class EltadorVideoEditorApi : IEltadorVideoEditorApi
    {
        /// <summary>
        /// Shared handle that supplies the native function table (Api) and the instance pointer
        /// (Instance); every method reads both from it on each call.
        /// </summary>
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorVideoEditorApi(IEltadorApiHandle eltadorHandle)
        {
            this._eltadorHandle = eltadorHandle;
        }

        public EltadorResult GetVideopath(out byte[] videoPath)
        {
            // The third out value of the native call is discarded; only the byte buffer is passed
            // back to the caller.
            var result = _eltadorHandle.Api.Eltador_GetVideopath(_eltadorHandle.Instance, out videoPath, out _);
            _eltadorHandle.HandleResult(result, nameof(GetVideopath));
            return result;
        }

        public EltadorResult SetVideopath(byte[] videoPath)
        {
            // The length is taken from the array itself, so a null array is sent with length 0 and
            // a 12-byte path is sent with length 12.
            var result = _eltadorHandle.Api.Eltador_SetVideopath(_eltadorHandle.Instance, videoPath, videoPath?.Length ?? 0);
            _eltadorHandle.HandleResult(result, nameof(SetVideopath));
            return result;
        }

        public EltadorResult GetVideoEditorState(out bool enabled)
        {
            var result = _eltadorHandle.Api.Eltador_GetVideoEditorState(_eltadorHandle.Instance, out enabled);
            _eltadorHandle.HandleResult(result, nameof(GetVideoEditorState));
            return result;
        }

        public EltadorResult SetVideoEditorState(bool enabled)
        {
            var result = _eltadorHandle.Api.Eltador_SetVideoEditorState(_eltadorHandle.Instance, enabled);
            _eltadorHandle.HandleResult(result, nameof(SetVideoEditorState));
            return result;
        }

        public EltadorResult ShowGridLines(bool showGridLines)
        {
            // The flag becomes the text argument of a console command, so true sends
            // "rec_drawViewfinderOverlay 1" and false sends "rec_drawViewfinderOverlay 0".
            var showGridLinesStr = showGridLines ? "1" : "0";
            var result = _eltadorHandle.Api.Eltador_ExecuteConsoleCommand(_eltadorHandle.Instance, "rec_drawViewfinderOverlay " + showGridLinesStr, false);
            _eltadorHandle.HandleResult(result, nameof(ShowGridLines));
            return result;
        }


        public EltadorResult GetVideoPathKeyframeCount(out uint keyframeCount)
        {
            var result = _eltadorHandle.Api.Eltador_GetVideoPathKeyframeCount(_eltadorHandle.Instance, out keyframeCount);
            _eltadorHandle.HandleResult(result, nameof(GetVideoPathKeyframeCount));
            return result;
        }

        public EltadorResult GetVideoPathParameters(out VideoPathParams parameters)
        {
            var result = _eltadorHandle.Api.Eltador_GetVideoPathParameters(_eltadorHandle.Instance, out parameters);
            _eltadorHandle.HandleResult(result, nameof(GetVideoPathParameters));
            return result;
        }

        public EltadorResult SetVideoPathParameters(in VideoPathParams parameters)
        {
            var result = _eltadorHandle.Api.Eltador_SetVideoPathParameters(_eltadorHandle.Instance, parameters);
            _eltadorHandle.HandleResult(result, nameof(SetVideoPathParameters));
            return result;
        }

        public EltadorResult GetKeyframeAt(int index, out Keyframe keyframe)
        {
            // The out value starts as Keyframe.INVALID so it is assigned on every path before the
            // native call overwrites it.
            keyframe = Keyframe.INVALID;
            var result = _eltadorHandle.Api.Eltador_GetKeyframeParameters(_eltadorHandle.Instance, index, out keyframe);
            _eltadorHandle.HandleResult(result, nameof(GetKeyframeAt));
            return result;
        }

        /// <summary>
        /// When no index is given, -1 is passed to the native call as is; any other index goes
        /// through unchanged.
        /// </summary>
        public EltadorResult CreateKeyframe(in Keyframe keyframe, int index = -1)
        {
            var result = _eltadorHandle.Api.Eltador_CreateKeyframe(_eltadorHandle.Instance, keyframe, index);
            _eltadorHandle.HandleResult(result, nameof(CreateKeyframe));
            return result;
        }

        public EltadorResult UpdateKeyframe(in Keyframe keyframe, int index)
        {
            var result = _eltadorHandle.Api.Eltador_UpdateKeyframe(_eltadorHandle.Instance, keyframe, index);
            _eltadorHandle.HandleResult(result, nameof(UpdateKeyframe));
            return result;
        }

        public EltadorResult DeleteKeyframeAt(int index)
        {
            var result = _eltadorHandle.Api.Eltador_DeleteKeyframe(_eltadorHandle.Instance, index);
            _eltadorHandle.HandleResult(result, nameof(DeleteKeyframeAt));
            return result;
        }

        public EltadorResult DeleteAllKeyframes()
        {
            var result = _eltadorHandle.Api.Eltador_DeleteAllKeyframes(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(DeleteAllKeyframes));
            return result;
        }

        /// <summary>
        /// No range check is made here; the index goes to the native call unchanged, as in
        /// UpdateKeyframe and DeleteKeyframeAt.
        /// </summary>
        public EltadorResult EnterKeyframeAt(int index)
        {
            var result = _eltadorHandle.Api.Eltador_EnterKeyframe(_eltadorHandle.Instance, index);
            _eltadorHandle.HandleResult(result, nameof(EnterKeyframeAt));
            return result;
        }

        public EltadorResult GetEnteredKeyframe(out int index)
        {
            var result = _eltadorHandle.Api.Eltador_GetEnteredKeyframe(_eltadorHandle.Instance, out index);
            _eltadorHandle.HandleResult(result, nameof(GetEnteredKeyframe));
            return result;
        }

        public EltadorResult LeaveKeyframe()
        {
            var result = _eltadorHandle.Api.Eltador_LeaveKeyframe(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(LeaveKeyframe));
            return result;
        }

        public EltadorResult RegisterOnKeyframeEnteredInteractivelyCallback(EltadorCallbackKeyframeEnteredInteractively onEntered, out IDisposable subscriptionContext)
        {
            // MakePinnedDelegate yields two things: the pointer passed to native code, and the GC
            // handle that keeps the delegate alive. The handle is wrapped in the returned
            // disposable, so the delegate stays reachable until the caller disposes
            // subscriptionContext.
            var pinnedFunctionPointer = onEntered.MakePinnedDelegate(out var gcHandle);
            // This is assigned before the native call, so subscriptionContext is set even when
            // registration returns an error code.
            subscriptionContext = new CallbackHandleWrapper(gcHandle);
            var result = _eltadorHandle.Api.Eltador_RegisterOnKeyframeEnteredInteractivelyCallback(_eltadorHandle.Instance, pinnedFunctionPointer);
            _eltadorHandle.HandleResult(result, nameof(RegisterOnKeyframeEnteredInteractivelyCallback));
            return result;
        }

        public EltadorResult RegisterOnKeyframeCreatedInteractivelyCallback(EltadorCallbackKeyframeCreatedInteractively onCreated, out IDisposable subscriptionContext)
        {
            // Uses the same pinning and ownership pattern as the entered callback: disposing
            // subscriptionContext releases the GC handle that keeps onCreated reachable.
            var pinnedFunctionPointer = onCreated.MakePinnedDelegate(out var gcHandle);
            subscriptionContext = new CallbackHandleWrapper(gcHandle);
            var result = _eltadorHandle.Api.Eltador_RegisterOnKeyframeCreatedInteractivelyCallback(_eltadorHandle.Instance, pinnedFunctionPointer);
            _eltadorHandle.HandleResult(result, nameof(RegisterOnKeyframeCreatedInteractivelyCallback));
            return result;
        }

        #region (Conditionally) Deprecated Methods

        /// <summary>
        /// Explicit interface members forward to the public methods of the same name. Inside an
        /// explicit implementation the simple name binds to the public class member, not back to
        /// this one, so the call does not recurse.
        /// </summary>
        EltadorResult IEltadorVideoEditorApi.SetVideoPathParameters(in VideoPathParams parameters)
        {
            return SetVideoPathParameters(parameters);
        }

        EltadorResult IEltadorVideoEditorApi.CreateKeyframe(in Keyframe keyframe, int index)
        {
            return CreateKeyframe(keyframe, index);
        }

        EltadorResult IEltadorVideoEditorApi.UpdateKeyframe(in Keyframe keyframe, int index)
        {
            return UpdateKeyframe(keyframe, index);
        }

        #endregion
    }
}
