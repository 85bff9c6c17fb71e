// Stand-in for RhinoCommon's Rhino.Render (render content and materials with their static content events,
// the document's render-material table, Sun, GroundPlane): plain state; adding, changing or deleting a
// render material raises ContentAdded / ContentChanged / ContentDeleted as Rhino does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Rhino.Render
{
    public abstract class RenderContent
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public string Name { get; set; }
        public RenderContent Parent { get; internal set; }
        public bool TopLevel => Parent == null;
        public RenderContent TopLevelParent => Parent == null ? this : Parent.TopLevelParent;
        public RhinoDoc Document { get; internal set; }

        public static event EventHandler<RenderContentEventArgs> ContentAdded;
        public static event EventHandler<RenderContentChangedEventArgs> ContentChanged;
        public static event EventHandler<RenderContentEventArgs> ContentDeleted;

        internal static void RaiseAdded(RenderContent c) => ContentAdded?.Invoke(null, new RenderContentEventArgs(c));
        internal static void RaiseDeleted(RenderContent c) => ContentDeleted?.Invoke(null, new RenderContentEventArgs(c));

        /// <summary>Ends an edit of this content: raises ContentChanged (the host's material editor committing a change).</summary>
        public void EndChange() => ContentChanged?.Invoke(null, new RenderContentChangedEventArgs(this));
    }

    public class RenderTexture : RenderContent
    {
        public string FileName { get; set; }
    }

    public class RenderMaterial : RenderContent
    {
        private readonly Dictionary<string, RenderTexture> _children = new();

        public Color DiffuseColor { get; set; } = Color.White;
        public double Transparency { get; set; }
        public double Reflectivity { get; set; }

        public RenderTexture GetTextureFromUsage(string childSlotName) => _children.TryGetValue(childSlotName, out var t) ? t : null;

        public bool SetChild(RenderTexture texture, string childSlotName)
        {
            texture.Parent = this;
            _children[childSlotName] = texture;
            return true;
        }

        /// <summary>
        /// Only the name, diffuse color and transparency are copied here, and reflectivity is left
        /// at zero, while RhinoCommon builds the material from all of its settings.
        /// </summary>
        public static RenderMaterial CreateBasicMaterial(DocObjects.Material material, RhinoDoc doc)
            => new() { Name = material?.Name, DiffuseColor = material?.DiffuseColor ?? Color.White, Transparency = material?.Transparency ?? 0 };
    }

    public class RenderMaterialTable : IEnumerable<RenderMaterial>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RenderMaterial> _materials = new();

        internal RenderMaterialTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _materials.Count;

        public bool Add(RenderMaterial material)
        {
            material.Document = _doc;
            _materials.Add(material);
            RenderContent.RaiseAdded(material);
            return true;
        }

        public bool Remove(RenderMaterial material)
        {
            if (!_materials.Remove(material)) return false;
            RenderContent.RaiseDeleted(material);
            return true;
        }

        public IEnumerator<RenderMaterial> GetEnumerator() => _materials.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RenderContentEventArgs : EventArgs
    {
        internal RenderContentEventArgs(RenderContent content) { Content = content; }
        public RenderContent Content { get; }
    }

    public class RenderContentChangedEventArgs : RenderContentEventArgs
    {
        internal RenderContentChangedEventArgs(RenderContent content) : base(content) { }
    }

    public class RenderPropertyChangedEvent : EventArgs
    {
        internal RenderPropertyChangedEvent(RhinoDoc document) { Document = document; }
        public RhinoDoc Document { get; }
    }

    /// <summary>The document sun: angles in degrees; setting one raises the static Changed event.</summary>
    public class Sun
    {
        private bool _enabled;
        private double _azimuth = 135, _altitude = 45;

        public static event EventHandler<RenderPropertyChangedEvent> Changed;

        public bool Enabled { get => _enabled; set { _enabled = value; Changed?.Invoke(this, new RenderPropertyChangedEvent(RhinoDoc.ActiveDoc)); } }
        public double Azimuth { get => _azimuth; set { _azimuth = value; Changed?.Invoke(this, new RenderPropertyChangedEvent(RhinoDoc.ActiveDoc)); } }
        public double Altitude { get => _altitude; set { _altitude = value; Changed?.Invoke(this, new RenderPropertyChangedEvent(RhinoDoc.ActiveDoc)); } }
    }

    public class GroundPlane
    {
        public bool Enabled { get; set; }
        public bool AutoAltitude { get; set; } = true;
        public double Altitude { get; set; }
    }
}
