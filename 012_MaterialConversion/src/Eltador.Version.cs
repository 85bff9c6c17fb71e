// ReSharper disable once CheckNamespace

namespace MaterialConversion
{
    /// <summary>
    ///     Enum listing of supported Revit release levels.
    /// </summary>
    public enum RevitReleaseLevel
    {
        /// <summary>
        /// Members are numbered 0 to 9 in ascending order.
        /// </summary>
        Version0   = 0,

        Version1   = 1,

        Version2   = 2,

        Version3   = 3,

        Version4   = 4,

        Version5   = 5,

        Version6   = 6,

        Version7   = 7,

        Version8   = 8,

        Version9   = 9
    }
}
