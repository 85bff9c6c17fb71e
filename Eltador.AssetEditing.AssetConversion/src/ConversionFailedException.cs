using System;

namespace Eltador.AssetEditing.AssetConversion;

/// <summary>
/// Exception that is thrown when an asset conversion fails.
/// </summary>
[Serializable]
public class ConversionFailedException : Exception
{
    /// <summary>
    /// Get-only and set once by the constructor, so it cannot change after the exception is thrown.
    /// </summary>
    public string SourceFile { get;  }

    public ConversionFailedException(string message, string sourceFile) : base(message)
    {
        SourceFile = sourceFile;
    }
}
