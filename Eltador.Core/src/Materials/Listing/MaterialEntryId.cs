namespace Eltador.Materials.Listing
{
    /// <summary>
    /// Identifies a material entry by the host's own object for it (e.g. an ICadMaterial or a
    /// package file name); two ids are equal when they wrap equal objects.
    /// </summary>
    public sealed class MaterialEntryId : IEquatable<MaterialEntryId>
    {
        private readonly object _nativeId;

        public MaterialEntryId(object nativeId)
        {
            _nativeId = nativeId;
        }

        public object GetNativeId()
        {
            return _nativeId;
        }

        public bool Equals(MaterialEntryId other)
        {
            return other != null && Equals(_nativeId, other._nativeId);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MaterialEntryId);
        }

        public override int GetHashCode()
        {
            return _nativeId?.GetHashCode() ?? 0;
        }
    }
}
