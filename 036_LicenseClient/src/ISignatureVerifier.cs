namespace LicenseClient
{
	/// <summary>
	/// Checks a signature string against the given bytes.
	/// </summary>
	public interface ISignatureVerifier
	{
        bool VerifySignature(byte[] data, string signature);
	}
}
