using System;

namespace Eltador.Gui.Licensing
{
    /// <summary>
    /// Marks a window whose content needs a licence: <see cref="WindowLicense"/> covers it while
    /// the licence allows no content features.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class LicenseRequiredAttribute : Attribute
    {
    }
}
