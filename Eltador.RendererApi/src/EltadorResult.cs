namespace Eltador.RendererApi {
/// <summary>
/// Implicit values run from OK = 0 in declaration order. Inserting or reordering shifts every later
/// code, so append new codes at the end.
/// </summary>
public enum EltadorResult
{
    OK,                     ///< no error
    NOT_IMPLEMENTED,        ///< not implemented
    GENERIC_ERROR,          ///< general error, e.g. not convertible file format
    INVALID_PARAMETER,      ///< parameter error
    INVALID_FILE,           ///< file doesn't exist, path invalid, file type invalid
    INVALID_OPERATION,      ///< operation invalid, e.g. trying to reset before initialization, etc.
    ENGINE_NOT_INITIALIZED, ///< return if engine not initialized, e.g. startPlayer() blocking function was never called
    MODEL_DOES_NOT_EXIST,   ///< a requested model does not exist
    MODEL_ALREADY_EXISTS,   ///< a requested model id already exists
    MODEL_STILL_IN_USE,     ///< a model that is supposed to be removed is still in use
    INSTANCE_DOES_NOT_EXIST,///< a requested instance does not exist
    INSTANCE_ALREADY_EXISTS,///< a requested instance id already exists
    MATERIAL_DOES_NOT_EXIST,///< a requested material does not exist
    MATERIAL_ALREADY_EXISTS,///< a requested material id already exists
    LIGHT_DOES_NOT_EXIST,   ///< a requested light does not exist
    LIGHT_ALREADY_EXISTS,   ///< a requested light already exists
    VIEW_DOES_NOT_EXIST,    ///< a requested view does not exist
    VIEW_ALREADY_EXISTS,    ///< a requested view already exists
    NO_RENDER_WINDOW,       ///< no or no valid render window exists, e.g. _hWnd parameter is null
    SOUND_SOURCE_DOES_NOT_EXIST, ///< a requested sound source does not exist
    INVALID_TEXTURE,        ///< an invalid texture was given (missing, too big, etc)
    IO_ERROR,               ///< An input/output error occured (failed read or write operation)
    CANCELLED,              ///< The action was cancelled by the user or internally
    INVALID_ID,             ///< The ID is invalid (such as reserved IDs, IDs from another library etc)
    GROUP_ALREADY_EXISTS,   ///< A group with the given ID (or default is none was supplied) already exists
    GROUP_DOES_NOT_EXIST,   ///< A group ID was supplied which does not exist or is invalid
    INVALID_STATE,          ///< An action has been done that is supposed to have a specific state, but doesn't.
    INTERNAL_TIMEOUT,       ///< An internal timeout occurred
    GROUP_EMPTY,            ///< A group ID was supplied which refers to an empty group
    GROUP_INVALID,          ///< A group ID was supplied which refers to an invalid object
    SUCCESS = OK,           ///< Same as OK
}

}
