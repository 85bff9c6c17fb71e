/*
 * Status codes returned by the native calls; SU_ERROR_NONE (0) means success, and SUModelRef
 * checks against it before throwing with the code in the message.
 */
using GlmSharp;
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    [Serializable]
    public enum SUResult
    {
        SU_ERROR_NONE = 0,
        SU_ERROR_NULL_POINTER_INPUT = 1,
        SU_ERROR_INVALID_INPUT = 2,
        SU_ERROR_NULL_POINTER_OUTPUT = 3,
        SU_ERROR_INVALID_OUTPUT = 4,
        SU_ERROR_OVERWRITE_VALID = 5,
        SU_ERROR_GENERIC = 6,
        SU_ERROR_SERIALIZATION = 7,
        SU_ERROR_OUT_OF_RANGE = 8,
        SU_ERROR_NO_DATA = 9,
        SU_ERROR_INSUFFICIENT_SIZE = 10,
        SU_ERROR_UNKNOWN_EXCEPTION = 11,
        SU_ERROR_MODEL_INVALID = 12,
        SU_ERROR_MODEL_VERSION = 13,
        SU_ERROR_LAYER_LOCKED = 14
    }
}
