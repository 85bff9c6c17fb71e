/*
 * Declares a disposable scope that hands out the renderer's feature areas through one typed
 * accessor per area, each using the Try pattern: a bool result, with the API in an out parameter.
 */
using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Because it is IDisposable, a scope fits a using block. Check each TryGet result before
    /// touching its out value, because this contract says nothing about that value when the result
    /// is false.
    /// </summary>
    public interface IEltadorApiScope : IDisposable
    {
        /// <summary>
        /// Each area is requested separately, so a caller that needs several areas makes one call
        /// per area.
        /// </summary>
        bool TryGetWorldApi(out IEltadorWorldApi worldApi);
        bool TryGetCameraApi(out IEltadorCameraApi cameraApi);
        bool TryGetKeyboardInputApi(out IEltadorKeyboardInputApi keyboardInputApi);
        bool TryGetCaptureApi(out IEltadorCaptureApi captureApi);
        bool TryGetSceneApi(out IEltadorSceneApi sceneApi);
        bool TryGetSunAndLocationApi(out IEltadorSunAndLocationApi sunAndLocationApi);
        bool TryGetSelectionApi(out IEltadorSelectionApi selectionApi);
        bool TryGetAnnotationApi(out IEltadorAnnotationApi annotationApi);
        bool TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi);
        bool TryGetSettingsApi(out IEltadorSettingsApi settingsApi);
        bool TryGetRpcApi(out IEltadorRpcApi rpcApi);
        bool TryGetWindowApi(out IEltadorWindowApi windowApi);
        bool TryGetVideoEditorApi(out IEltadorVideoEditorApi videoEditorApi);
        bool TryGetHardwareApi(out IEltadorHardwareApi hardwareApi);
        bool TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi);
        bool TryGetInteractionApi(out IEltadorInteractionApi interactionApi);
        bool TryGetPlaceholderApi(out IEltadorPlaceholderApi placeholderApi);
        bool TryGetIntersectionQueryApi(out IEltadorIntersectionQueryApi intersectionQueryApi);
        /// <summary>
        /// The method and parameter are named for footprint images, but the out type is
        /// IEltadorFootprintPathApi.
        /// </summary>
        bool TryGetFootprintImageApi(out IEltadorFootprintPathApi footprintImageApi);
        bool TryGetInputApi(out IEltadorInputApi inputApi);
    }
}
