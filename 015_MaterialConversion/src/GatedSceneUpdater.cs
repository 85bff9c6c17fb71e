/*
 * Forwards material changes to a plugin session and redraws the live viewport, but only while the
 * refresh gate allows updates. Apply and SetName both change the session first, then call
 * PushSceneUpdate, which reads the session state back and sends it with the tracked root geometry.
 */
namespace MaterialConversion;

public class GatedSceneUpdater
{
    private readonly IPluginSession session;

    private readonly IObservableValue observableValue;

    private readonly IInstanceTracker instanceTracker;

    private readonly IRefreshGate refreshGate;

    public GatedSceneUpdater(IPluginSession session, IObservableValue observableValue, IInstanceTracker instanceTracker, IRefreshGate refreshGate)
    {
        this.session = session;
        this.observableValue = observableValue;
        this.instanceTracker = instanceTracker;
        this.refreshGate = refreshGate;
    }

    public void Apply(string name, MaterialDefinition definition)
    {
        // When the gate refuses, the definition is dropped rather than queued, leaving session and
        // scene unchanged.
        if (this.refreshGate.CanUpdate())
        {
            this.session.Subscribe(name, definition);
            this.PushSceneUpdate();
        }
    }

    public void SetName(string oldName, string newName)
    {
        if (this.refreshGate.CanUpdate())
        {
            this.session.SetOption(oldName, newName);
            this.PushSceneUpdate();
        }
    }

    private void PushSceneUpdate()
    {
        var state = this.session.GetState();
        var viewport = this.observableValue.Value.LiveViewport;
        // With no live viewport the session change stays applied, but nothing is redrawn.
        if (viewport == null)
        {
            return;
        }

        viewport.UpdateScene(new()
            {
                Geometry = this.instanceTracker.RootInstance,
                Materials = new (state),
            });
    }
}
