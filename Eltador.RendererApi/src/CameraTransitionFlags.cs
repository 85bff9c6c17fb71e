using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// The values are distinct bits and may be OR-combined. A new flag needs the next free bit, 32.
    /// </summary>
    [Flags]
    public enum CameraTransitionFlags : uint
    {
        NONE = 0,

        /// <summary>
        /// Sets the specified fly mode BEFORE initializing any movement.
        /// </summary>
        SET_FLY_MODE = 1,

        /// <summary>
        /// Interpolates the camera from its current position to the specified target.
        /// </summary>
        FLY_TO_TARGET = 2,

        /// <summary>
        /// Optional version of FLY_TO_TARGET. Interpolates the camera from its current position to the specified target,
        /// if the distance between the camera's current position and the target is larger than ~0.1m. Otherwise it teleports.
        /// </summary>
        OPTIONAL_FLY_TO_TARGET = 4,

        /// <summary>
        /// Use this method to "reset" the camera to its "default" position, which is either:
        /// - its custom home position
        /// OR (if no home position has been defined)
        /// - the position it had right after loading a model (typically facing south-east with some distance towards the entire model in northgrid),
        ///   BEFORE any movement has occured.
        /// </summary>
        ASSUME_DEFAULT_POSITION = 8,

        /// <summary>
        /// By specifying NO_HOME_POSITION you can disable the usage of the home position.
        /// NOTE: NO_HOME_POSITION is automatically applied when using the SET_FLY_MODE or FLY_TO_TARGET / OPTIONAL_FLY_TO_TARGET flag!
        /// </summary>
        NO_HOME_POSITION = 16,
    };
}
