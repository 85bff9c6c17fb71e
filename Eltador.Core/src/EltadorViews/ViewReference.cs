using System;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// Versionable reference to another view by name; it is stored with type name "ViewReference",
    /// version 1.
    /// </summary>
    public class ViewReference : IVersionableData
    {
        public string Name { get; set; }

        public string TypeName { get; } = nameof(ViewReference);

        public int Version { get; } = 1;
    }
}
