/*
 * Callback shape that receives a MultiViewState model and the integer id of the active view pane.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;

public delegate void MultiViewStateEventHandler(Models.MultiViewState state, int activeViewPaneId);
