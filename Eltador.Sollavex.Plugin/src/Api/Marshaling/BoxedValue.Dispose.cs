namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public unsafe readonly partial struct BoxedValue<T>
{
    /// <summary>
    /// Hands Value back to the native cleanup; Value must not be read afterwards.
    /// </summary>
    public void Dispose()
    {
        if (_cleanup != null)
        {
            _cleanup(Value);
        }
    }
}
