using Eltador.License;

namespace Eltador.Gui.Bootstrapping
{
    /// <summary>
    /// The licence windows: those the licence check asks for, and the key entry.
    /// </summary>
    public interface ILicenseWindowFactory : ILicensingWindowFactory
    {
        /// <summary>
        /// True once a key was entered that the licence accepted.
        /// </summary>
        bool? ShowLicenseInputDialog();
    }
}
