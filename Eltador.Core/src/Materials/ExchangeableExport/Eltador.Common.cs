/*
 * Defines serializable material data for exchange, in which colors and vectors are float arrays,
 * textures carry a file path and transform, and optional grass and water blocks add type-specific
 * values. Every class in the materials namespace calls LicenseManager.Validate in its static
 * constructor, so the first use of any of them runs the license provider named in its attribute.
 * LicenseCrypto routes signature checks and signed-data decryption through the native bridge under
 * one shared lock, and also does CBC encryption and decryption with the bridge's key and IV.
 * WebServiceClient and IDataExchangeService pass raw byte arrays to and from a remote service.
 */
namespace Eltador.Materials.ExchangeableExport
{
    [global::System.Serializable]
    [global::System.ComponentModel.LicenseProvider(typeof(global::LicenseNative.NativeLicenseBridge))]
    public class ExchangeableGrassParameters
    {
        public float GrassHeight;

        public float GrassHeightVariation;

        public ExchangeableGrassParameters()
        {
        }

        /// <summary>
        /// Runs once, before the type is first used; if Validate throws, the runtime wraps it in a
        /// TypeInitializationException and the type stays unusable for the rest of the app domain.
        /// </summary>
        static ExchangeableGrassParameters()
        {
            global::System.ComponentModel.LicenseManager.Validate(typeof(ExchangeableGrassParameters));
        }
    }

    [global::System.Serializable]
    [global::System.ComponentModel.LicenseProvider(typeof(global::LicenseNative.NativeLicenseBridge))]
    public class ExchangeableMaterial
    {
        /// <summary>
        /// Public fields are what [Serializable] writes, by field name, so renaming or removing any
        /// of them changes the serialized form.
        /// </summary>
        public string Name;

        /// <summary>
        /// Defaults to DEFAULT (0); the grass and water blocks below start null and nothing here
        /// links them to this value.
        /// </summary>
        public ExchangeableMaterialType Type = ExchangeableMaterialType.DEFAULT;

        public bool DoubleSided = false;

        /// <summary>
        /// No length is enforced on any color array in these classes; readers must not assume three
        /// or four entries.
        /// </summary>
        public float[] DiffuseColor;

        public ExchangeableMaterialTexture DiffuseTexture = null;

        public float ImageFade;

        public float Opacity;

        public ExchangeableMaterialTexture MaskTexture = null;

        public float[] TintColor;

        public bool IsSolidGlass;

        public float[] EmissiveColor;

        public float EmissiveStrength;

        public ExchangeableMaterialTexture BumpTexture = null;

        public float BumpAmount;

        /// <summary>
        /// Starts at UNDEFINED (0), the same value an unset enum field would hold.
        /// </summary>
        public ExchangeableBumpMapKind BumpMapType = ExchangeableBumpMapKind.UNDEFINED;

        public float Roughness;

        public ExchangeableMaterialTexture RoughnessTexture = null;

        public float Metallic;

        public float Specular;

        public float Refraction;

        public ExchangeableGrassParameters GrassParamters = null;

        public ExchangeableWaterParameters WaterParamters = null;

        public ExchangeableMaterial()
        {
        }

        static ExchangeableMaterial()
        {
            global::System.ComponentModel.LicenseManager.Validate(typeof(ExchangeableMaterial));
        }
    }

    [global::System.Serializable]
    [global::System.ComponentModel.LicenseProvider(typeof(global::LicenseNative.NativeLicenseBridge))]
    public class ExchangeableMaterialTexture
    {
        public string File;

        /// <summary>
        /// Length and layout are not checked here; a null or short array passes through unchanged.
        /// </summary>
        public float[] Transformation;

        public bool IsInverted;

        public float Brightness;

        public ExchangeableMaterialTexture()
        {
        }

        static ExchangeableMaterialTexture()
        {
            global::System.ComponentModel.LicenseManager.Validate(typeof(ExchangeableMaterialTexture));
        }
    }

    [global::System.Serializable]
    [global::System.ComponentModel.LicenseProvider(typeof(global::LicenseNative.NativeLicenseBridge))]
    public class ExchangeableWaterParameters
    {
        public float[] WaterColor;

        public float[] WindDirection;

        public float WaveHeight;

        public float WaveScale;

        public float CausticsIntensity;

        public ExchangeableWaterParameters()
        {
        }

        static ExchangeableWaterParameters()
        {
            global::System.ComponentModel.LicenseManager.Validate(typeof(ExchangeableWaterParameters));
        }
    }

    [global::System.Serializable]
    public enum ExchangeableBumpMapKind
    {
        /// <summary>
        /// Values are explicit numbers; since serialized data stores the number, existing values
        /// must keep their numbers.
        /// </summary>
        UNDEFINED = 0,
        HEIGHT_MAP = 1,
        NORMAL_MAP = 2
    }

    [global::System.Serializable]
    public enum ExchangeableMaterialType
    {
        DEFAULT = 0,
        GRASS = 1,
        WATER = 2,
        FOLIAGE = 3,
        CLEARCOAT = 4
    }
}

/// <summary>
/// Has no members; its type is passed to the bridge as an argument in both signed-data calls.
/// </summary>
internal class ILLicenseModule
{
    public ILLicenseModule()
    {
    }
}

namespace IntelliLock.Licensing
{
    internal class LicenseCrypto
    {
        /// <summary>
        /// Shared static buffer; DecryptSignedData returns whatever this holds after the bridge
        /// call, so concurrent callers see the same field.
        /// </summary>
        internal static byte[] decrypted;

        /// <summary>
        /// Returns true only when the bridge call yields a non-null object; this call differs from
        /// DecryptSignedData only in its last two flags, true then false here and false then true
        /// there.
        /// </summary>
        public static bool VerifySignature(byte[] data)
        {
            // Serializes every bridge call in this class on one lock object shared with the
            // bridge.
            lock (global::LicenseNative.NativeLicenseBridge.SyncLock)
            {
                return new global::LicenseNative.NativeLicenseBridge().H08koYjJmJ(null, typeof(ILLicenseModule), null, true, false, false, false, "", "", data, false, true, false) != null;
            }
        }

        /// <summary>
        /// Resets the field to an empty array first, so if the bridge call fills nothing the caller
        /// gets an empty array rather than an earlier result.
        /// </summary>
        public static byte[] DecryptSignedData(byte[] data)
        {
            decrypted = new byte[0];

            lock (global::LicenseNative.NativeLicenseBridge.SyncLock)
            {
                new global::LicenseNative.NativeLicenseBridge().H08koYjJmJ(null, typeof(ILLicenseModule), null, true, false, false, false, "", "", data, false, false, true);
            }

            return decrypted;
        }

        /// <summary>
        /// Encrypts in CBC mode with the bridge's fixed key and IV, so equal inputs always give
        /// equal outputs; unlike DecryptData, any exception here reaches the caller.
        /// </summary>
        public static byte[] EncryptData(byte[] data)
        {
            byte[] input = data;
            global::System.Security.Cryptography.SymmetricAlgorithm algorithm = global::CryptoHelpers.CryptoUtilities.haIyGaeup();
            algorithm.Mode = global::System.Security.Cryptography.CipherMode.CBC;
            global::System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor(global::LicenseNative.NativeLicenseBridge.AesKey, global::LicenseNative.NativeLicenseBridge.AesIV);
            global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream();
            global::System.Security.Cryptography.CryptoStream cryptoStream = new global::System.Security.Cryptography.CryptoStream((global::System.IO.Stream)stream, encryptor, global::System.Security.Cryptography.CryptoStreamMode.Write);
            cryptoStream.Write(input, 0, input.Length);
            // Writes the final padded block; without it the last partial block would never reach
            // the memory stream.
            cryptoStream.FlushFinalBlock();
            byte[] result = stream.ToArray();
            stream.Close();
            return result;
        }

        /// <summary>
        /// Mirror of EncryptData with the same key and IV, so it only reverses output from that
        /// method.
        /// </summary>
        public static byte[] DecryptData(byte[] data)
        {
            byte[] result;
            try
            {
                byte[] input = data;
                global::System.Security.Cryptography.SymmetricAlgorithm algorithm = global::CryptoHelpers.CryptoUtilities.haIyGaeup();
                algorithm.Mode = global::System.Security.Cryptography.CipherMode.CBC;
                global::System.Security.Cryptography.ICryptoTransform decryptor = algorithm.CreateDecryptor(global::LicenseNative.NativeLicenseBridge.AesKey, global::LicenseNative.NativeLicenseBridge.AesIV);
                global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream();
                global::System.Security.Cryptography.CryptoStream cryptoStream = new global::System.Security.Cryptography.CryptoStream((global::System.IO.Stream)stream, decryptor, global::System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(input, 0, input.Length);
                cryptoStream.FlushFinalBlock();
                byte[] output = stream.ToArray();
                stream.Close();
                cryptoStream.Close();
                result = output;
            }
            catch
            {
                result = null;
            }

            return result;
        }

        public static byte[] GetMasterKeyToken()
        {
            // Passes the bytes from GetMasterKeyBytes through the helper and returns its result
            // unchanged.
            return global::CryptoHelpers.CryptoUtilities.y0Ev1HohZ(GetMasterKeyBytes());
        }

        internal static byte[] GetMasterKeyBytes()
        {
            // Encoding.Unicode is UTF-16 little-endian, so each character outside surrogate pairs
            // becomes two bytes, e.g. a 10-character string gives 20 bytes.
            return global::System.Text.Encoding.Unicode.GetBytes(global::CryptoHelpers.CryptoUtilities.tIIgLaEAD(5176));
        }

        public LicenseCrypto()
        {
        }

        static LicenseCrypto()
        {
            // Ensures the shared buffer is never null, even before DecryptSignedData is first
            // called.
            decrypted = new byte[0];
        }
    }

    internal class WebServiceClient
    {
        public static byte[] SendDataToWebService(string url, byte[] data)
        {
            // A new proxy is built for every call with the given URL; nothing is cached between
            // calls.
            global::LicenseNative.NativeLicenseBridge.WebServiceProxy proxy = new global::LicenseNative.NativeLicenseBridge.WebServiceProxy(url);
            return proxy.mb83Ohs2Yb(data);
        }

        public WebServiceClient()
        {
        }
    }
}

namespace Eltador.Web
{
    /// <summary>
    /// Values are implicit, so PRODUCTION is 0 and is what an unset field of this type holds.
    /// </summary>
    public enum EndpointType
    {
        PRODUCTION,
        SANDBOX,
        LOCAL
    }
}

namespace IntelliLock.Licensing
{
    /// <summary>
    /// Implicit values run from 0 for Inbuilt to 2 for HDD; reordering the members changes their
    /// numbers.
    /// </summary>
    internal enum LicenseLocation
    {
        [global::System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        Inbuilt,
        [global::System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        ExternalAssembly,
        [global::System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        HDD
    }

    internal enum LicenseStatus
    {
        /// <summary>
        /// NotChecked is 0, so an unset status field reads as not yet checked.
        /// </summary>
        NotChecked,
        Licensed,
        EvaluationMode,
        EvaluationExpired,
        LicenseFileNotFound,
        HardwareNotMatched,
        InvalidSignature,
        ServerValidationFailed,
        Deactivated,
        Reactivated,
        FloatingLicenseUserExceeded,
        FloatingLicenseServerError,
        FullVersionExpired,
        FloatingLicenseServerTimeout
    }
}

/// <summary>
/// The Name values on the contract, the operation and the parameter set the wire names, so the C#
/// names can change freely while those strings must match the remote service.
/// </summary>
[global::System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
[global::System.ServiceModel.ServiceContract(Name = "hKbV0NIkrxmjDtgaD7cJbeLP")]
public interface IDataExchangeService
{
    /// <summary>
    /// A single operation takes and returns a raw byte array; any structure in it is left to the
    /// callers on each side.
    /// </summary>
    [global::System.ServiceModel.OperationContract(Name = "EIGwTGOrLkVIf0FnPhJw9iR")]
    [global::System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
    byte[] ExchangeData([global::System.ServiceModel.MessageParameter(Name = "d2QSbxaR18gYVFU8I0")] byte[] data);
}
