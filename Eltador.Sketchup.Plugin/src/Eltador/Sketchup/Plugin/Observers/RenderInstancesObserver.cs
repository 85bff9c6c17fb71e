using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.Plugin.Observers
{
    /// <summary>
    /// Observer for the render instances.
    /// </summary>
    public class RenderInstancesObserver : ICommonObserver
    {
        /// <summary>
        /// Creates a new instance of the <see cref="RenderInstancesObserver"/> class.
        /// </summary>
        public RenderInstancesObserver(ISketchup sketchup)
        {
            // The observer registers itself with the application while being constructed, so
            // notifications can arrive as soon as the constructor returns.
            sketchup.AddObserver(this);
        }

        /// <summary>
        /// Event that is triggered when an observer is attached.
        /// </summary>
        public event EventHandler ObserverAttached;

        /// <summary>
        /// Event that is triggered when render instances are updated.
        /// </summary>
        public event EventHandler<RenderInstancesUpdatedEventArgs> RenderInstancesUpdated;

        public void OnObserverAttached()
        {
            // With no subscribers, the notification is dropped.
            ObserverAttached?.Invoke(this, EventArgs.Empty);
        }

        public void OnRenderInstancesUpdated(EntityId modelId, string pluginName, IComponentDefinition componentDefinition)
        {
            // The arguments passed in are forwarded unchanged, one event per notification; with no
            // subscribers, nothing is raised.
            RenderInstancesUpdated?.Invoke(this, new RenderInstancesUpdatedEventArgs
            {
                ModelId = modelId,
                PluginName = pluginName,
                ComponentDefinition = componentDefinition
            });
        }
    }

    /// <summary>
    /// Event args for render instances updated event.
    /// </summary>
    public class RenderInstancesUpdatedEventArgs
    {
        /// <summary>
        /// The entity id.
        /// </summary>
        public EntityId ModelId { get; set; }
        /// <summary>
        /// The plugin name.
        /// </summary>
        public string PluginName { get; set; }
        /// <summary>
        /// The component definition.
        /// </summary>
        public IComponentDefinition ComponentDefinition { get; set; }
    }
}
