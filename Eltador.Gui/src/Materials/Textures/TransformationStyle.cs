using System;


namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// Provides transformation style options.
    /// </summary>
    [Serializable]
    public enum TransformationStyle
    {
        /// <summary>
        /// The transformation values are interpreted as metric units.
        /// </summary>
        Metric,

        /// <summary>
        /// The transformation values are interpreted as factor values.
        /// </summary>
        Factor,

        /// <summary>
        /// The transformation values are interpreted as the editor's user interface presents them.
        /// </summary>
        Ui,
    }
}
