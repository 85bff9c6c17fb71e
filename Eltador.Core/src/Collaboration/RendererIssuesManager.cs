/*
 * Mirrors issue viewports into the renderer as annotations, keyed by the owning issue's id and
 * coloured by that issue's state. Each public method opens a renderer API scope and does nothing
 * if no annotation API is available. Viewports with neither a position nor a camera position are
 * never shown.
 */
using System;
using System.Linq;
using GlmSharp;
using Eltador.RendererApi;

namespace Eltador.Collaboration
{
    public class RendererIssuesManager
    {
        private readonly IEltadorInstance _instance;

        public RendererIssuesManager(IEltadorInstance instance)
        {
            _instance = instance;
        }

        private static bool IsValid(IViewport viewport)
        {
            // A viewport counts as valid if either position is set; Add and Update check this
            // before ToAnnotation, so the throw in GetEffectivePosition is not reached from them.
            return viewport.Position.HasValue || viewport.CameraPosition.HasValue;
        }

        private static int GetOwnerId(IViewport viewport)
        {
            return viewport.Owner.Id;
        }

        /// <summary>
        /// Adds an annotation for given viewport in the renderer.
        /// Does nothing and returns false if the viewport is without a position or camera position.
        /// </summary>
        public bool Add(IViewport viewport)
        {
            if (!IsValid(viewport))
                return false;
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetAnnotationApi(out var api))
                {
                    var annotation = ToAnnotation(viewport);
                    // The result is true only when the renderer answers OK.
                    return api.AddAnnotation(ref annotation) == EltadorResult.OK;
                }
            }

            return false;
        }

        private static Annotation ToAnnotation(IViewport viewport)
        {
            var position = GetEffectivePosition(viewport);
            var stateColor = viewport.Owner.State.Color;
            // The state colour's ScR, ScG and ScB channels become the annotation's RGB vector.
            var color = new vec3(stateColor.ScR, stateColor.ScG, stateColor.ScB);
            return new Annotation(GetOwnerId(viewport), position, color);
        }

        private static vec3 GetEffectivePosition(IViewport viewport)
        {
            // Position takes precedence over CameraPosition; e.g. with both set, the annotation
            // sits at Position.
            return viewport.Position ?? viewport.CameraPosition ??
                   throw new ArgumentException("Could not extract a position from the viewport");
        }

        public void Update(IViewport viewport)
        {
            if (!IsValid(viewport))
                return;
            using var scope = _instance.BeginApiScope();
            if (!scope.TryGetAnnotationApi(out var api))
                return;
            // The old annotation is removed by owner id and a new one added, so changes to
            // position and state colour show up; the add result is ignored.
            api.RemoveAnnotation(GetOwnerId(viewport));
            var annotation = ToAnnotation(viewport);
            api.AddAnnotation(ref annotation);
        }

        public void Remove(params IViewport[] viewports) => Remove(viewports.Select(GetOwnerId).ToArray());

        public void Remove(params int[] ids)
        {
            // Null or empty input returns before a scope is opened.
            if (ids?.Any() != true)
                return;
            using var scope = _instance.BeginApiScope();
            if (!scope.TryGetAnnotationApi(out var api))
                return;
            foreach (var id in ids)
            {
                api.RemoveAnnotation(id);
            }
        }

        public void Clear()
        {
            using var scope = _instance.BeginApiScope();
            if (!scope.TryGetAnnotationApi(out var api))
                return;

            api.RemoveAllAnnotations();
        }
    }
}
