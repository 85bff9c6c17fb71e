/*
 * Groups stateless native utilities for image, skybox, video, version and log-path queries. These
 * calls use the native API directly without a renderer instance or HandleResult, so failures
 * surface only as return values or, for the string getters, as exceptions. Converted PNG data is
 * copied into a managed array and the native buffer is then freed.
 */
namespace Eltador.RendererApi
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    public class EltadorUtilitiesApi : IEltadorUtilitiesApi
    {
        private readonly IEltadorApiNative _api;

        public EltadorUtilitiesApi(IEltadorApiNative api)
        {
            _api = api;
        }

        public BumpMapKind DetectBumpMapType(string filename)
        {
            return _api.Eltador_DetectBumpMapType(filename);
        }

        public BumpMapKind DetectBumpMapType(byte[] imageBytes, string mimeType = null)
        {
            // The buffer length is taken from the array, so a null imageBytes throws before the
            // native call; mimeType may stay null.
            return _api.Eltador_DetectBumpMapTypeFromBuffer(imageBytes, imageBytes.Length, mimeType);
        }

        public bool ValidateSkyboxFile(string filename)
        {
            return _api.Eltador_ValidateSkyboxFile(filename);
        }

        public EltadorResult ExtractSkyboxParameters(string filename, out EltadorAPI.SkyboxParams skyboxParams)
        {
            return _api.Eltador_ExtractSkyboxParameters(filename, out skyboxParams);
        }

        public bool TryConvertToPng(byte[] imageBytes, out byte[] convertedImageBytes)
        {
            // On success the native side returns a buffer pointer and its length, which the caller
            // must free.
            var r = _api.Eltador_ConvertToPng(imageBytes, imageBytes.Length, out var ptrData, out var ptrLength);
            if(r != EltadorResult.OK)
            {
                // On failure no buffer is freed, and the out array is null.
                convertedImageBytes = null;
                return false;
            }

            try
            {
                convertedImageBytes = new byte[ptrLength];
                Marshal.Copy(ptrData, convertedImageBytes, 0, ptrLength);
                return true;
            }
            finally
            {
                // The native buffer is released with FreeCoTaskMem even if the allocation or copy
                // throws.
                Marshal.FreeCoTaskMem(ptrData);
            }
        }

        public VideoCheckResult CheckVideoTextureSupport(string videoTexturePath)
        {
            return _api.Eltador_CheckVideoTextureSupport(videoTexturePath);
        }

        public bool TryGenerateVideoThumbnail(string videoTexturePath, string thumbnailPath)
        {
            // Any result other than OK is reported only as false, so the specific failure code is
            // lost.
            return _api.Eltador_GenerateVideoThumbnail(videoTexturePath, thumbnailPath) == EltadorResult.OK;
        }

        public string GetVersion()
        {
            var version = new StringBuilder(64);
            // The builder's capacity of 64 is passed as the buffer size, so the native side must
            // fit the version string in it.
            var res = _api.Eltador_GetVersion(version, (ulong)version.Capacity);

            if(res != EltadorResult.OK)
            {
                // A non-OK result throws ArgumentException instead of returning the code.
                throw new ArgumentException("Internal API error");
            }

            return version.ToString();
        }

        public string GetVersionWithBuild()
        {
            var version = new StringBuilder(64);
            var res = _api.Eltador_GetVersionWithBuild(version, (ulong)version.Capacity);

            if (res != EltadorResult.OK)
            {
                throw new ArgumentException("Internal API error");
            }

            return version.ToString();
        }

        public string GetLogDirectory()
        {
            var logPath = new StringBuilder(512);
            // The log path gets a larger buffer of 512, with the same rule that a non-OK result
            // throws ArgumentException.
            var res = _api.Eltador_GetLogDirectory(logPath, (ulong)logPath.Capacity);

            if (res != EltadorResult.OK)
            {
                throw new ArgumentException("Internal API error");
            }

            return logPath.ToString();
        }
    }
}
