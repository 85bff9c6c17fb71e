namespace Eltador.License
{
    /// <summary>
    /// Provides a generic fingerprint of this device so across device activations are detected.
    /// </summary>
    public interface IFingerprintProvider
    {
        /// <summary>
        /// Returns raw bytes identifying this device.
        /// </summary>
        byte[] GetFingerprint();
    }
}
