/*
 * Declares the renderer-side state for native massings. Models are stored per
 * ConfiguredModelDefinition, and instances are keyed by RendererInstanceId. Hiding and the mass
 * visual effect are settable properties, with change notification inherited from
 * INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.WorldTransfer;
using static Eltador.WorldTransfer.EltadorView;

namespace Eltador.Renderer
{
    public interface IRendererNativeMassingsWorldState : INotifyPropertyChanged
    {
        bool AreMassingsHidden { get; set; }

        /// <summary>
        /// Read-only, unlike AreMassingsHidden and MassEffect, which callers can set.
        /// </summary>
        bool IsNativeMassingSupported { get; }

        IVisualEffect MassEffect { get; set; }

        /// <summary>
        /// Mouse interaction with rendered entities arrives with EntityMouseInteractionEventArgs.
        /// </summary>
        event EventHandler<EntityMouseInteractionEventArgs> RendererMouseEvent;

        void AddModel(ConfiguredModelDefinition configuredModelDefinition, SentModel model);

        /// <summary>
        /// Models are keyed by their configured definition.
        /// </summary>
        bool TryGetModel(ConfiguredModelDefinition configuredModelDefinition, out SentModel model);

        void AddInstance(RendererInstanceId instanceId, ModelInstanceParams instanceParams);

        void RemoveInstance(RendererInstanceId instanceId);

        void ClearAllInstances();

        void ClearAllModels();

        IEnumerable<int> GetUnusedModelIds();

        void RemoveUnusedModels();

        /// <summary>
        /// Resets the massing state held for the renderer.
        /// </summary>
        void ResetRendererState();
    }
}
