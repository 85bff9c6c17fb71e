/*
 * Callback that receives a Layer through an in parameter, which passes it read-only by reference.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;
public delegate void ReceiveLayer(in Layer layer);
