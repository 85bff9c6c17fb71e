namespace Eltador.Revit.Plugin.EmbeddedData
{
    /// <summary>
    /// Strings used to describe two different types of embedded data modifications during Revit transactions.
    /// </summary>
    public class EmbeddedDataTransactionText
    {
        /// <summary>
        /// String describing an action of adding or modifying embedded data entities.
        /// </summary>
        public string StoreName { get; init; }

        /// <summary>
        /// String describing an action of removing embedded data entities.
        /// </summary>
        public string DeleteName { get; init; }
    }
}
