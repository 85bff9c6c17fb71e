namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public readonly unsafe partial struct BoxedOptional<T>
{
    /// <summary>
    /// Hands Value back to the native cleanup when there is one; an empty optional owns nothing.
    /// </summary>
    public void Dispose()
    {
        if (Value != null && _cleanup != null)
        {
            _cleanup(Value);
        }
    }
}
