namespace Eltador.Cad.EmbeddedData;

/// <summary>
/// Thrown when the CAD fails to read or write embedded data.
/// </summary>
public class EmbeddedDataException : Exception
{
    public EmbeddedDataException(Exception innerException)
        : base(innerException.Message, innerException) { }

    public EmbeddedDataException(string message, Exception innerException)
        : base(message, innerException) { }
}
