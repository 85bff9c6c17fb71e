/*
 * Declares a check of a string signature against raw data bytes.
 */
namespace Eltador.License.Utils
{
	public interface IClientHttpCrypto
	{
        bool VerifySignature(byte[] data, string signature);
	}
}
