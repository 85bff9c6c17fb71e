using GlmSharp;
using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Plugin mode for Eltador, tailored towards VR streaming applications.
    /// </summary>
	public interface IEltadorStreamingApi
    {
        /// <summary>
        /// Starts a new streaming context.
        /// </summary>
        /// <remarks>
        /// An internal output buffer will be allocated depending on the size of <paramref name="config"/>.
        /// </remarks>
        /// <param name="config">Configures streaming parameters.</param>
        /// <param name="callback">Callback to be registered, reporting completion of streaming operations.</param>
        /// <param name="userData">Additional data to be transferred to the callback.</param>
        /// <param name="handle">Handle to the streaming context.</param>
		EltadorResult StartStreaming(EltadorStreamingConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, IntPtr userData, out EltadorStreamingHandle handle);

        /// <summary>
        /// Queries the state of a streaming context.
        /// </summary>
        /// <param name="handle">Handle to the streaming context to be querried.</param>
        /// <param name="info">Information on the querried streaming context.</param>
        EltadorResult GetStreamInformation(EltadorStreamingHandle handle, out EltadorStreamInformation info);

        /// <summary>
        /// Signals a context to stop streaming.
        /// </summary>
        /// <param name="handle">Handle to the streaming context to be stopped.</param>
        EltadorResult StopStreaming(EltadorStreamingHandle handle);

        /// <summary>
        /// For <see cref="EltadorStreamingMode.SYNCHRONOUS"/> contexts:
        /// renders a frame and signals that the frame has been rendered. Callback execution and render output of
        /// this call are finished before this function returns.
        /// </summary>
        /// <remarks>
        /// Can only be called on <see cref="EltadorStreamingMode.SYNCHRONOUS"/> streaming contexts.
        /// </remarks>
        /// <param name="config">Camera frame to be rendered.</param>
        /// <param name="callback">Callback to be invoked on frame completion.</param>
        /// <param name="userData">Additional data to be transferred during callback invocation.</param>
		EltadorResult GetSingleFrame(EltadorSingleFrameConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, IntPtr userData);


    }
}
