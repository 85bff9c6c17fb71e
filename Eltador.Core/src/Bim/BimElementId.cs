namespace Eltador.Bim
{
    /// <summary>
    /// Identifies a BIM element by the host object it was made from; two ids are equal when they
    /// wrap the same object.
    /// </summary>
    public readonly record struct BimElementId(object Id);
}
