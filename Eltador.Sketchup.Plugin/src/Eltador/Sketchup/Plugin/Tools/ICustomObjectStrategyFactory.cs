using Eltador.Cad.CustomObjects;


namespace Eltador.Sketchup.Plugin.Tools;

/// <summary>
/// Method to create a new strategy for a <see cref="CustomObject"/>
/// </summary>
public interface ICustomObjectStrategyFactory
{
    /// <summary>
    /// <see cref="ICustomObjectStrategy.Data"/>
    /// </summary>
    ICustomObjectStrategy CreateStrategy(CustomObject data);
}
