using System.Globalization;

namespace Eltador.MaterialDeployment.Adapter.DTOs;

public class QueryRequest
{
    /// <summary>
    /// Requested languge
    /// </summary>
    public CultureInfo Language { get; set; }

    /// <summary>
    /// Search text, can also contain search operators
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Used for best fitting material search
    /// </summary>
    public string ClientVersion { get; set; }

    /// <summary>
    ///  Category
    /// </summary>
    public Guid? Category { get; set; }

    /// <summary>
    /// Passed through unchanged; QueryAsync leaves it null when no codes are given.
    /// </summary>
    public ICollection<string> AccessCodes { get; set; }
}
