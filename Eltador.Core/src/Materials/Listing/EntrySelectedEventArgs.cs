namespace Eltador.Materials.Listing
{
    public class EntrySelectedEventArgs : EventArgs
    {
        public EntrySelectedEventArgs(MaterialEntryId id)
        {
            Id = id;
        }

        public MaterialEntryId Id { get; }
    }
}
