using System;

using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

/// <summary>
/// Eltador Annotation API wrapper.
/// </summary>
/// <remarks>
/// Contains all Eltador API entries for annotations working with immediate mode runtime instance.
/// </remarks>
internal class EltadorAnnotationApi : IEltadorAnnotationApi
{
    /// <summary>
    /// Handle holding the eltador api and the initialized runtime instance. Reference can be shared with other API
    /// instances if they use the same instance
    /// </summary>
    private readonly IEltadorApiHandle _eltadorHandle;

    /// <summary>
    /// Creates a new API instance.
    /// </summary>
    /// <param name="eltadorHandle">Handle to the Eltador API and the initialized runtime instance.</param>
    public EltadorAnnotationApi(IEltadorApiHandle eltadorHandle)
    {
        _eltadorHandle = eltadorHandle;
    }


    /// <summary>
    /// Adds an annotation to the scene.
    /// </summary>
    /// <param name="annotation">The annotation to be added</param>
    /// <returns>The Result of calling the function.</returns>
    /// <remarks>
    /// The annotation must have a valid URL and resolution. If the annotation was added successfully, it is uniquely identified by the annotation AnnotationId.
    /// </remarks>
    public EltadorResult AddAnnotation(in Annotation annotation)
    {
        // Every call goes through HandleResult with the method name before the raw result is
        // returned to the caller.
        var result = _eltadorHandle.Api.Eltador_AddAnnotation(_eltadorHandle.Instance, in annotation);
        _eltadorHandle.HandleResult(result, nameof(AddAnnotation));
        return result;
    }

    /// <summary>
    /// Removes an annotation from the scene.
    /// </summary>
    /// <param name="annotationId">The type id of the annotation that should be removed</param>
    /// <returns>The Result of calling the funtion. Indicates if an annotation with the specified type id could be removed from the scene.</returns>
    public EltadorResult RemoveAnnotation(int annotationId)
    {
        var result = _eltadorHandle.Api.Eltador_RemoveAnnotation(_eltadorHandle.Instance, annotationId);
        _eltadorHandle.HandleResult(result, nameof(RemoveAnnotation));
        return result;
    }

    /// <summary>
    /// Removes all annotations from the scene.
    /// </summary>
    /// <returns>The Result of calling the funtion.</returns>
    public EltadorResult RemoveAllAnnotations()
    {
        var result = _eltadorHandle.Api.Eltador_RemoveAllAnnotations(_eltadorHandle.Instance);
        _eltadorHandle.HandleResult(result, nameof(RemoveAllAnnotations));
        return result;
    }

    /// <summary>
    /// Registers a callback that is called when the selection status of an annotation has changed.
    /// </summary>
    /// <param name="onAnnotationSelectionStatusChanged">Callback that is supposed to be called if the annotation selection status changes</param>
    /// <param name="subscriptionContext">IDisposable to deregister the callback</param>
    /// <returns>Result of the function call</returns>
    public EltadorResult RegisterAnnotationSelectionChangedCallback(
        EltadorCallbackAnnotationSelectionStatusChanged onAnnotationSelectionStatusChanged,
        out IDisposable subscriptionContext)
    {
        // A null callback is still passed to the engine, which lets the caller register nothing;
        // in that case no handle is pinned and the subscription context stays null.
        EltadorCallbackAnnotationSelectionStatusChanged? onAnnotationSelectionStatusChangedFunc = null;
        subscriptionContext = null;
        if (onAnnotationSelectionStatusChanged != null)
        {
            // The delegate must stay pinned while the engine can call it, because the garbage
            // collector cannot see native references; disposing the returned context releases it.
            onAnnotationSelectionStatusChangedFunc =
                MarshalExtensions.MakePinnedDelegate(onAnnotationSelectionStatusChanged, out var handle);
            subscriptionContext = new CallbackHandleWrapper(handle);
        }

        // The handle is created before registration and is not released when registration fails,
        // so the caller owns the context either way.
        var result = _eltadorHandle.Api.Eltador_RegisterAnnotationSelectionChangedCallback(_eltadorHandle.Instance,
            onAnnotationSelectionStatusChangedFunc);
        _eltadorHandle.HandleResult(result, nameof(RegisterAnnotationSelectionChangedCallback));
        return result;
    }
}
