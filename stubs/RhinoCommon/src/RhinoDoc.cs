// Stand-in for RhinoCommon's Rhino.RhinoDoc: a document with object, material, light, layer, block,
// render-material and named-view tables, one view, and the static document and table events Rhino raises.
using System;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc document) { Document = document; }
        public RhinoDoc Document { get; }
        public uint DocumentSerialNumber => Document.RuntimeSerialNumber;
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        internal DocumentOpenEventArgs(RhinoDoc document, string fileName) : base(document) { FileName = fileName; }
        public string FileName { get; }
    }

    public class RhinoDoc
    {
        private static uint _nextSerialNumber = 1;
        private uint _nextUndoRecord = 1;

        private RhinoDoc(string path)
        {
            RuntimeSerialNumber = _nextSerialNumber++;
            Path = path;
            Objects = new ObjectTable(this);
            Materials = new MaterialTable(this);
            Lights = new LightTable(this);
            Layers = new LayerTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            RenderMaterials = new Render.RenderMaterialTable(this);
            Views = new Display.ViewTable();
        }

        public static RhinoDoc ActiveDoc { get; private set; }

        public uint RuntimeSerialNumber { get; }
        public string Path { get; }
        public string Name => string.IsNullOrEmpty(Path) ? null : System.IO.Path.GetFileName(Path);
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public bool IsClosed { get; private set; }

        public ObjectTable Objects { get; }
        public MaterialTable Materials { get; }
        public LightTable Lights { get; }
        public LayerTable Layers { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public Render.RenderMaterialTable RenderMaterials { get; }
        public NamedViewTable NamedViews { get; } = new();
        public Display.ViewTable Views { get; }
        public EarthAnchorPoint EarthAnchorPoint { get; set; } = new();
        public Render.GroundPlane GroundPlane { get; } = new();

        /// <summary>Opens a new document (the host's File > New) and makes it the active one.</summary>
        public static RhinoDoc CreateHeadless(string path)
        {
            var doc = new RhinoDoc(path);
            BeginOpenDocument?.Invoke(null, new DocumentOpenEventArgs(doc, path));
            ActiveDoc = doc;
            EndOpenDocument?.Invoke(null, new DocumentOpenEventArgs(doc, path));
            ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(doc));
            return doc;
        }

        public void Dispose()
        {
            IsClosed = true;
            CloseDocument?.Invoke(null, new DocumentEventArgs(this));
            if (ActiveDoc == this) ActiveDoc = null;
        }

        public uint BeginUndoRecord(string description) => _nextUndoRecord++;

        public bool EndUndoRecord(uint undoRecordSerialNumber) => undoRecordSerialNumber > 0;

        public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<DocumentEventArgs> CloseDocument;
        public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;

        public static event EventHandler<MaterialTableEventArgs> MaterialTableEvent;
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        public static event EventHandler<InstanceDefinitionTableEventArgs> InstanceDefinitionTableEvent;
        public static event EventHandler<LightTableEventArgs> LightTableEvent;
        public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
        public static event EventHandler<TextureMappingEventArgs> TextureMappingEvent;

        internal static void RaiseAddRhinoObject(RhinoObject obj) => AddRhinoObject?.Invoke(null, new RhinoObjectEventArgs(obj));
        internal static void RaiseDeleteRhinoObject(RhinoObject obj) => DeleteRhinoObject?.Invoke(null, new RhinoObjectEventArgs(obj));
        internal static void RaiseModifyObjectAttributes(RhinoModifyObjectAttributesEventArgs e) => ModifyObjectAttributes?.Invoke(null, e);
        internal static void RaiseMaterialTableEvent(MaterialTableEventArgs e) => MaterialTableEvent?.Invoke(null, e);
        internal static void RaiseLightTableEvent(LightTableEventArgs e) => LightTableEvent?.Invoke(null, e);
        internal static void RaiseLayerTableEvent(LayerTableEventArgs e) => LayerTableEvent?.Invoke(null, e);
        internal static void RaiseInstanceDefinitionTableEvent(InstanceDefinitionTableEventArgs e) => InstanceDefinitionTableEvent?.Invoke(null, e);

        /// <summary>Assigns a texture mapping to an object channel (Modified event when the channel had one).</summary>
        public void SetTextureMapping(RhinoObject obj, int channel, TextureMapping mapping)
        {
            bool had = obj.TextureMappings.ContainsKey(channel);
            obj.TextureMappings[channel] = mapping;
            TextureMappingEvent?.Invoke(null, new TextureMappingEventArgs(this, had ? TextureMappingEventType.Modified : TextureMappingEventType.Added, mapping));
        }

        public enum TextureMappingEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3 }

        public class TextureMappingEventArgs : EventArgs
        {
            internal TextureMappingEventArgs(RhinoDoc document, TextureMappingEventType eventType, TextureMapping newMapping)
            {
                Document = document;
                EventType = eventType;
                NewMapping = newMapping;
            }

            public RhinoDoc Document { get; }
            public TextureMappingEventType EventType { get; }
            public TextureMapping NewMapping { get; }
        }
    }
}
