namespace Eltador.Cad.CustomObjects
{
    /// <summary>
    /// Data of an object which Eltador places and edits in the CAD through
    /// <see cref="ICadCustomObjects"/>. Each kind of object derives from this record.
    /// </summary>
    public abstract record CustomObject;
}
