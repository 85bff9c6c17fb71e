using System;

namespace Eltador.RendererApi
{
    public interface IEltadorAnnotationApi
    {
        /// <summary>
        /// `in` passes the annotation by read-only reference without copying it.
        /// </summary>
        EltadorResult AddAnnotation(in Annotation annotation);
        
        EltadorResult RemoveAnnotation(int annotationId);

        /// <summary>
        /// The out context stands for the subscription; keep it for as long as the callback should
        /// stay registered.
        /// </summary>
        EltadorResult RegisterAnnotationSelectionChangedCallback(EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged onAnnotationSelectionStatusChanged, 
            out IDisposable subscriptionContext);
        /// <summary>
        /// Every operation reports its outcome through EltadorResult rather than through
        /// exceptions.
        /// </summary>
        EltadorResult RemoveAllAnnotations();
        
    }

}
