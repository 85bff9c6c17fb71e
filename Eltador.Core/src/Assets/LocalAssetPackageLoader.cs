namespace Eltador.Assets
{
    /// <summary>
    /// Loads packages of the local asset index (<see cref="LocalAssetFileProvider"/>).
    /// </summary>
    public class LocalAssetPackageLoader : FileSystemAssetPackageLoader
    {
        public LocalAssetPackageLoader(LocalAssetFileProvider assetFileProvider) : base(assetFileProvider)
        {
        }
    }
}
