using Eltador.Sketchup.SketchupApi.Sketchup;


namespace Eltador.Sketchup.Plugin;

/// <summary>
/// Interface for loading sketchup models from files.
/// To be implemented in order to be injected as dependency.
/// </summary>
public interface ISketchupNativeModelLoader
{
    /// <summary>
    /// Interface.LoadModel
    /// </summary>
    /// <param name="filePath">filePath</param>
    /// <returns>Returns Model if loading is successfully otherwise null</returns>
    IModel LoadModel(string filePath);
}
