/*
 * Holds a CAD version in a System.Version and exposes its parts as Major, Minor and Patch, while
 * derived records supply the semantic and informational strings. Any string that Version.TryParse
 * rejects gives 0.0 and does not throw.
 */
using System;
using System.Text;
using Eltador.Cad;

namespace Eltador;

/// <summary>
/// Defines a CAD version as combination of major, minor, and patch version.
/// </summary>
public abstract record CadVersion : ICadVersionInformation
{
    /// <summary>
    /// Backing field that contains the actual version of the CAD.
    /// </summary>
    private readonly Version _semanticVersion;
    
    public int Major => _semanticVersion.Major;
    
    public int Minor => _semanticVersion.Minor;
    
    /// <summary>
    /// Build is -1 for versions made from two numbers, from the parameterless constructor or from
    /// an unparsable string, so Patch can be -1.
    /// </summary>
    public int Patch => _semanticVersion.Build;

    public abstract string ToSemanticString();
    public abstract string ToInformationalString();
    
    protected CadVersion()
    {
        _semanticVersion = new Version();
    }

    protected CadVersion(int major, int minor)
    {
        _semanticVersion = new Version(major, minor);
    }

    protected CadVersion(int major, int minor, int patch)
    {
        _semanticVersion = new Version(major, minor, patch);
    }

    protected CadVersion(string semanticString)
    {
        if (Version.TryParse(semanticString, out var version))
        {
            _semanticVersion = version;
        }
        else
        {
            _semanticVersion = new Version();
        }
    }

    protected string GetThreeDigitString()
    {
        // For example, 12.3 has Build -1 and becomes "12.3.0", while 12.3.4 stays as it is.
        // ToString(3) would throw on a two-part version.
        return _semanticVersion.Build == -1 ? _semanticVersion.ToString(2) + ".0" : _semanticVersion.ToString(3);
    }

    protected string GetTwoDigitString()
    {
        return _semanticVersion.ToString(2);
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(CadVersion));
        builder.Append(" { ");
        // The output reads "CadVersion { Major = 1, Minor = 2, Patch = 3 }". The space before the
        // closing brace is added only when PrintMembers returns true.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // This prints the public parts rather than the backing Version, so a two-part version
        // prints Patch = -1.
        builder.Append($"{nameof(Major)} = {Major.ToString()}");
        builder.Append($", {nameof(Minor)} = {Minor.ToString()}");
        builder.Append($", {nameof(Patch)} = {Patch.ToString()}");
        return true;
    }
}
