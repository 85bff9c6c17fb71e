namespace Eltador.Materials.Listing
{
    /// <summary>
    /// Tells which entry changed and how; Entry is null when the entry was removed.
    /// </summary>
    public class MaterialEntryChangeEventArgs : EventArgs
    {
        public MaterialEntryChangeEventArgs(MaterialEntryId id, MaterialEntryChangeAction action, MaterialEntry entry)
        {
            Id = id;
            Action = action;
            Entry = entry;
        }

        public MaterialEntryId Id { get; }

        public MaterialEntryChangeAction Action { get; }

        public MaterialEntry Entry { get; }
    }
}
