using Eltador.WebServices.Options;

namespace Eltador.WebServices.Extensions;

public static class GuidExtensions
{
    /// <summary>
    /// Gives a request without a key a new one.
    /// </summary>
    public static void EnsureGuid(this IGuid request)
    {
        if (request.Guid == Guid.Empty)
        {
            request.Guid = Guid.NewGuid();
        }
    }
}
