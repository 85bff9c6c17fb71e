/*
 * Callback shape that carries no data, for notifications where the event itself is the whole
 * message.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;

public delegate void ParameterlessEventHandler();
