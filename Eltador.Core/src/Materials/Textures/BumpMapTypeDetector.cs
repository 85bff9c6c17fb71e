using Eltador.RendererApi;

namespace Eltador.Materials.Textures
{
	/// <summary>
	/// Delegates detection to the renderer's utilities API and falls back to UNDEFINED when the API is
	/// unavailable.
	/// </summary>
	public class BumpMapTypeDetector : IBumpMapTypeDetector
	{
		private readonly IEltadorInstance _instance;

		public BumpMapTypeDetector(IEltadorInstance instance)
		{
			_instance = instance;
		}

		public BumpMapKind DetectBumpMapType(string filePath)
		{
			// A null or empty path gives UNDEFINED without opening an API scope.
			if (!string.IsNullOrEmpty(filePath))
			{
				using (var apiScope = _instance.BeginApiScope())
				{
					if (apiScope.TryGetUtilitiesApi(out var utilitiesApi))
					{
						return utilitiesApi.DetectBumpMapType(filePath);
					}
				}
			}

			return BumpMapKind.UNDEFINED;
		}

		/// <summary>
		/// Unlike the path overload, this one has no empty check; the bytes go straight to the API.
		/// </summary>
		public BumpMapKind DetectBumpMapType(byte[] imageBytes, string mimeType = null)
		{
			using (var apiScope = _instance.BeginApiScope())
			{
				if (apiScope.TryGetUtilitiesApi(out var utilitiesApi))
				{
					return utilitiesApi.DetectBumpMapType(imageBytes, mimeType);
				}
			}

			return BumpMapKind.UNDEFINED;
		}
	}
}
