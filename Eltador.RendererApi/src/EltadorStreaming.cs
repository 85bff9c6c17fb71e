using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Reference to an internal streaming context
    /// </summary>
    [Serializable]
	public readonly struct EltadorStreamingHandle
	{
		/// <summary>
		/// This is the only field: an opaque 64-bit value written by native code. Managed code has
		/// no member to build or read it.
		/// </summary>
		private readonly UInt64 handle;

	}

	/// <summary>
	/// Current state of a streaming context.
	/// </summary>
	/// <remarks>
	/// Use <see cref="EltadorAPI.Eltador_GetStreamInformation"/> to acquire <see cref="EltadorStreamInformation"/>.
	/// </remarks>
	public enum EltadorStreamingState : int
	{
        /// <summary>
        /// unrecognized streaming state
        /// </summary>
		UNDEFINED = 0,

        /// <summary>
        /// the running state
        /// </summary>
        RUNNING,

        /// <summary>
        /// the streaming context was stopped without errors
        /// </summary>
        STOPPED,

        /// <summary>
        /// an error occurred and the streaming context is still setting itself up
        /// </summary>
        STOPPING_ERROR,

        /// <summary>
        /// an error occurred and the streaming context has stopped
        /// </summary>
        STOPPED_ERROR,

        /// <summary>
        /// the streaming context is in the process of capturing a single frame for immedite readback
        /// </summary>
        STOPPING_SINGLE_FRAME,
	}

	/// <summary>
	/// Defines how frames are handled and output is delivered.
	/// </summary>
	public enum EltadorStreamingMode : int
	{
        /// <summary>
        /// unknown streaming mode
        /// </summary>
		UNDEFINED = 0,

        /// <summary>
        /// the render thread is halted after loading of a frame, and readback will be signalled. Call <see cref="EltadorAPI.Eltador_GetSingleFrame"/>
        /// to render a frame
        /// </summary>
        SYNCHRONOUS,

        /// <summary>
        /// frames are streamed at the requested FPS
        /// </summary>
        ASYNCHRONOUS,
	}

	/// <summary>
	/// Defines the format of delivered output frames. Currently, only one output format is described.
	/// </summary>
	public enum EltadorStreamingOutputFormat : int
	{
        /// <summary>
        /// unknown output format
        /// </summary>
		UNDEFINED = 0,

        /// <summary>
        /// Ûint8 encoding for color channels with alpha channel encoding coverage
        /// </summary>
		RGBA8,
	};

	/// <summary>
	/// Transport of the output frames
	/// </summary>
	public enum EltadorStreamingTransport : int
	{
		/// <summary>
		/// Zero is UNDEFINED in every streaming enum here, so default-initialized fields read as
		/// unset. Later values are numbered by position, so reordering changes the integers
		/// exchanged with native code.
		/// </summary>
		UNDEFINED = 0,

		/// <summary>
		/// Binary output to <see cref="EltadorStreamingConfig.ServerCPUMemory"/>
		/// </summary>
		SERVER_CPU_MEMORY,
	};
}
