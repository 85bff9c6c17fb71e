namespace Eltador
{
    /// <summary>
    /// Marks a snapshot of embedded data that can be restored later.
    /// </summary>
    public interface IEmbeddedDataResetPointToken
    {
    }
}
