// Stand-in for the Revit API (Autodesk.Revit.DB.Visual), the host program's own library: rendering assets as named
// property trees (an asset is a list of properties; a property may carry connected assets such as a bitmap), only
// the members the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetProperty
    {
        private readonly List<AssetProperty> _connected = new List<AssetProperty>();

        public AssetProperty(string name) { Name = name; }

        public string Name { get; }

        public IList<AssetProperty> GetAllConnectedProperties() => _connected.ToList();

        public AssetProperty GetConnectedProperty(int index) => index < _connected.Count ? _connected[index] : null;

        public Asset GetSingleConnectedAsset() => _connected.OfType<Asset>().FirstOrDefault();

        /// <summary>Connects a new, empty asset of the given schema (the host fills it from its schema's defaults).</summary>
        public void AddConnectedAsset(string schemaId) => _connected.Add(new Asset(schemaId));

        /// <summary>Connects a given asset (what the host example uses to build its materials).</summary>
        public void AddConnectedAsset(Asset asset) => _connected.Add(asset);

        public void RemoveConnectedAsset() => _connected.Clear();
    }

    public class AssetProperties : AssetProperty
    {
        private readonly List<AssetProperty> _properties = new List<AssetProperty>();

        public AssetProperties(string name) : base(name) { }

        public int Size => _properties.Count;

        public AssetProperty Get(int index) => _properties[index];

        public AssetProperty FindByName(string name) => _properties.FirstOrDefault(p => p.Name == name);

        /// <summary>Adds a property (what the host does when it loads an asset); a property of the same name is replaced.</summary>
        public T Add<T>(T property) where T : AssetProperty
        {
            _properties.RemoveAll(p => p.Name == property.Name);
            _properties.Add(property);
            return property;
        }
    }

    public class Asset : AssetProperties
    {
        public Asset(string name) : base(name) { }

        public bool IsValidObject { get; set; } = true;
    }

    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value) : base(name) { Value = value; }
        public string Value { get; set; }
    }

    public class AssetPropertyDistance : AssetProperty
    {
        private readonly ForgeTypeId _unit;
        public AssetPropertyDistance(string name, double value, ForgeTypeId unit) : base(name) { Value = value; _unit = unit; }
        public double Value { get; set; }
        public ForgeTypeId GetUnitTypeId() => _unit;
    }

    public class AssetPropertyInteger : AssetProperty
    {
        public AssetPropertyInteger(string name, int value) : base(name) { Value = value; }
        public int Value { get; set; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value) : base(name) { Value = value; }
        public double Value { get; set; }
    }

    public class AssetPropertyInt64 : AssetProperty
    {
        public AssetPropertyInt64(string name, long value) : base(name) { Value = value; }
        public long Value { get; set; }
    }

    public class AssetPropertyUInt64 : AssetProperty
    {
        public AssetPropertyUInt64(string name, ulong value) : base(name) { Value = value; }
        public ulong Value { get; set; }
    }

    public class AssetPropertyFloat : AssetProperty
    {
        public AssetPropertyFloat(string name, float value) : base(name) { Value = value; }
        public float Value { get; set; }
    }

    public class AssetPropertyEnum : AssetProperty
    {
        public AssetPropertyEnum(string name, int value) : base(name) { Value = value; }
        public int Value { get; set; }
    }

    public class AssetPropertyBoolean : AssetProperty
    {
        public AssetPropertyBoolean(string name, bool value) : base(name) { Value = value; }
        public bool Value { get; set; }
    }

    public class AssetPropertyReference : AssetProperty
    {
        public AssetPropertyReference(string name) : base(name) { }
    }

    public class AssetPropertyDoubleArray2d : AssetProperty
    {
        public AssetPropertyDoubleArray2d(string name, double u, double v) : base(name) { Value = new List<double> { u, v }; }
        public IList<double> Value { get; }
    }

    public class AssetPropertyDoubleArray3d : AssetProperty
    {
        private readonly double[] _values;
        public AssetPropertyDoubleArray3d(string name, double x, double y, double z) : base(name) { _values = new[] { x, y, z }; }
        public IList<double> GetValueAsDoubles() => _values.ToList();
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private double[] _values;
        public AssetPropertyDoubleArray4d(string name, double r, double g, double b, double a) : base(name) { _values = new[] { r, g, b, a }; }
        public IList<double> GetValueAsDoubles() => _values.ToList();

        /// <summary>Stores a color as four values from 0 to 1, alpha 1.</summary>
        public void SetValueAsColor(Color color) => _values = new[] { color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, 1.0 };
    }

    /// <summary>
    /// The edit scope of an appearance asset: Start hands out the element's asset, edited in place; Commit reports the
    /// element as changed (DocumentChanged), Cancel ends the scope without a change event.
    /// </summary>
    public class AppearanceAssetEditScope : IDisposable
    {
        private readonly Document _document;
        private AppearanceAssetElement _element;

        public AppearanceAssetEditScope(Document document) { _document = document; }

        public bool IsActive => _element != null;

        public Asset Start(ElementId assetElementId)
        {
            _element = _document.GetElement(assetElementId) as AppearanceAssetElement;
            return _element?.RenderingAsset;
        }

        public void Commit(bool updateRenderingAssetInViews)
        {
            if (_element == null) return;
            _document.Modified.Add(_element.Id);
            _document.Application?.RaiseDocumentChanged(_document, "Edit appearance", Events.UndoOperation.TransactionCommitted);
            _element = null;
        }

        public void Cancel() => _element = null;

        public void Dispose() => Cancel();
    }

    /// <summary>The property names every appearance asset schema shares.</summary>
    public static class SchemaCommon
    {
        public const string BaseSchema = "BaseSchema";
        public const string UIDefinition = "UIDefinition";
    }

    /// <summary>The property names of the unified bitmap schema.</summary>
    public static class UnifiedBitmap
    {
        public const string UnifiedbitmapBitmap = "unifiedbitmap_Bitmap";
        public const string UnifiedbitmapInvert = "unifiedbitmap_Invert";
        public const string UnifiedbitmapRGBAmount = "unifiedbitmap_RGBAmount";
        public const string TextureRealWorldScaleX = "texture_RealWorldScaleX";
        public const string TextureRealWorldScaleY = "texture_RealWorldScaleY";
        public const string TextureWAngle = "texture_WAngle";
    }
}
