/*
 * Wraps Revit API calls behind small adapter classes and turns Revit visual-asset properties into
 * typed wrapper objects. AssetExtractor builds an AssetWrapper for each asset it fetches. When a
 * caller reads a property through an indexer or connected-property method,
 * AssetPropertyWrapper.WrapProperty picks the typed subclass for it. EmbeddedAssemblyLoader and
 * EmbeddedStringTable load data from manifest resources through StreamDecoder.DecryptOrFallback.
 * WrapProperty's error message comes from EmbeddedStringTable. The geometry, parameter, plane,
 * location and visibility classes each pass one call through to Revit, with only the mesh builder
 * adding logic of its own.
 */
namespace Assets {
public class AssetExtractor : AssetProviderBase {
  public AssetExtractor() {}
  public IAsset GetRpcNodeAsset(Autodesk.Revit.DB.RPCNode node)
  {
    // The node is cast to ContentNode to reach GetAsset, and the result is wrapped the same way as
    // every other asset here.
    return new AssetWrapper(((Autodesk.Revit.DB.ContentNode)node).GetAsset());
  }
  public IAsset GetLightNodeAsset(Autodesk.Revit.DB.LightNode node)
  {
    return new AssetWrapper(((Autodesk.Revit.DB.ContentNode)node).GetAsset());
  }
  public IAsset GetAppearanceElementAsset(Autodesk.Revit.DB.AppearanceAssetElement element)
  {
    return new AssetWrapper(element.GetRenderingAsset());
  }
  public IAsset GetMaterialAsset(Autodesk.Revit.DB.MaterialNode node)
  {
    // GetAppearance and GetAppearanceOverride below read different assets from the same node, so
    // callers pick the method for the one they need.
    return new AssetWrapper(node.GetAppearance());
  }
  public IAsset GetMaterialOverrideAsset(Autodesk.Revit.DB.MaterialNode node)
  {
    return new AssetWrapper(node.GetAppearanceOverride());
  }
  public IAssetSet GetPhysicalAssetSet(Autodesk.Revit.ApplicationServices.Application application)
  {
    // The asset type is passed as a raw numeric cast, and the appearance set below uses a
    // different number. Each call wraps the Revit result set in a new AssetCollection.
    return new AssetCollection(application.get_Assets((Autodesk.Revit.DB.Visual.AssetType)5));
  }
  public IAssetSet GetAppearanceAssetSet(Autodesk.Revit.ApplicationServices.Application application)
  {
    return new AssetCollection(application.get_Assets((Autodesk.Revit.DB.Visual.AssetType)4));
  }
}
public class GeometryExporter : GeometryExporterBase {
  public GeometryExporter() {}
  public Autodesk.Revit.DB.XYZ GetFaceNormal(Autodesk.Revit.DB.PlanarFace face)
  {
    return face.FaceNormal;
  }
  /// <summary>
  /// Builds one Generic Model DirectShape from a triangle mesh. Revit only allows CreateElement and
  /// SetShape inside an open transaction on the document, so the caller must start one first.
  /// </summary>
  public void CreateTessellatedDirectShape(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.XYZ[] vertices, int[] indices, string name)
  {
    Autodesk.Revit.DB.TessellatedShapeBuilder builder = new Autodesk.Revit.DB.TessellatedShapeBuilder();
    builder.OpenConnectedFaceSet(false);
    // Indices are read in triples, each naming the vertices of one triangle. For example, {0,1,2,
    // 2,3,0} over four vertices gives two faces. A length that is not a multiple of 3 reads past
    // the array at indices[i+1] or [i+2] and throws outside the try.
    for (int i = 0; i < indices.Length; i += 3)
    {
      Autodesk.Revit.DB.XYZ item = vertices[indices[i]];
      Autodesk.Revit.DB.XYZ item2 = vertices[indices[i + 1]];
      Autodesk.Revit.DB.XYZ item3 = vertices[indices[i + 2]];
      // A triangle that AddFace rejects is dropped and the loop goes on to the next triple, so one
      // bad face does not stop the build.
      try
      {
        builder.AddFace(new Autodesk.Revit.DB.TessellatedFace(new System.Collections.Generic.List<Autodesk.Revit.DB.XYZ>(){item, item2, item3}, Autodesk.Revit.DB.ElementId.InvalidElementId));
      }
      catch
      {
      }
    }
    builder.CloseConnectedFaceSet();
    // The builder first tries to produce a solid. If it can't, the Salvage fallback keeps whatever
    // geometry it can still build instead of failing the whole shape.
    builder.Target = Autodesk.Revit.DB.TessellatedShapeBuilderTarget.Solid;
    builder.Fallback = Autodesk.Revit.DB.TessellatedShapeBuilderFallback.Salvage;
    builder.Build();
    System.Collections.Generic.IList<Autodesk.Revit.DB.GeometryObject> geometricalObjects = builder.GetBuildResult().GetGeometricalObjects();
    // The new element's category is fixed to Generic Model, and the caller supplies only its
    // geometry and name.
    Autodesk.Revit.DB.DirectShape directShape = Autodesk.Revit.DB.DirectShape.CreateElement(document, new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel));
    directShape.SetShape(geometricalObjects);
    directShape.Name = name;
  }
}
public class SharedParameterFactory : SharedParameterFactoryBase {
  public SharedParameterFactory() {}
  public Autodesk.Revit.DB.Definition CreateExternalDefinition(Autodesk.Revit.DB.Definitions definitions, string name, Autodesk.Revit.DB.ParameterType parameterType, string description, System.Guid guid, bool visible, bool userModifiable)
  {
    // All settings are copied into one options object. The Guid argument becomes the definition's
    // GUID, so the caller controls the parameter's identity.
    Autodesk.Revit.DB.ExternalDefinitionCreationOptions externalDefinitionCreationOptions = new Autodesk.Revit.DB.ExternalDefinitionCreationOptions(name, parameterType){Description = description, GUID = guid, Visible = visible, UserModifiable = userModifiable};
    Autodesk.Revit.DB.Definition definition = definitions.Create(externalDefinitionCreationOptions);
    return definition;
  }
}
internal class EmbeddedAssemblyLoader {
  /// <summary>
  /// The resolve handlers are attached before Assembly.Load runs. A failed lookup of the
  /// '&amp;'-suffixed name can then be answered by OnAssemblyResolve, which decodes the embedded
  /// resource.
  /// </summary>
  static EmbeddedAssemblyLoader() {
    System.AppDomain.CurrentDomain.ResourceResolve += new System.ResolveEventHandler(OnResourceResolve);
    System.AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(OnAssemblyResolve);
    System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
    string resName = GetEmbeddedResourceName(executingAssembly);
    resourceAssembly = System.Reflection.Assembly.Load(resName);
  }
  public EmbeddedAssemblyLoader() {}
  /// <summary>
  /// The body is empty. Calling it touches the class, which makes the runtime run the static
  /// constructor once if it has not run already.
  /// </summary>
  internal static void Initialize() {}
  /// <summary>
  /// Holds the assembly loaded by the static constructor, and OnResourceResolve searches its
  /// manifest for requested resources.
  /// </summary>
  static readonly System.Reflection.Assembly resourceAssembly;
  static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
  {
    System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
    string text = GetEmbeddedResourceName(executingAssembly);
    // Only requests whose name starts with the executing assembly's simple name plus '&' are
    // answered. Any other request returns null, which leaves resolution to other handlers or the
    // runtime.
    if (args.Name.StartsWith(text))
    {
      System.IO.Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
      // The resource stream goes through StreamDecoder.DecryptOrFallback with the constant 97L,
      // and the resulting bytes are loaded as a raw assembly image.
      byte[] buffer = StreamDecoder.DecryptOrFallback(97L, manifestResourceStream);
      return System.Reflection.Assembly.Load(buffer);
    }
    return null;
  }
  static string GetEmbeddedResourceName(System.Reflection.Assembly assembly)
  {
    string text = assembly.FullName;
    int num = text.IndexOf(',');
    if (num >= 0) {
      text = text.Substring(0, num);
    }
    return text + '&';
  }
  static System.Reflection.Assembly OnResourceResolve(object sender, System.ResolveEventArgs args)
  {
    // If the static constructor left resourceAssembly null, this branch returns that null, and
    // resolution fails as unanswered.
    if (object.ReferenceEquals(resourceAssembly, null)) {
      return resourceAssembly;
    }
    string[] manifestResourceNames = resourceAssembly.GetManifestResourceNames();
    // The handler answers only for an exact, case-sensitive match against a manifest resource
    // name, and returns the whole assembly that holds that resource.
    foreach (string text in manifestResourceNames)
    {
      if (text == args.Name) {
        return resourceAssembly;
      }
    }
    return null;
  }
}
public class PlaneFactory : PlaneFactoryBase {
  public PlaneFactory() {}
  public Autodesk.Revit.DB.Plane CreatePlaneByNormalAndOrigin(Autodesk.Revit.DB.XYZ normal, Autodesk.Revit.DB.XYZ origin)
  {
    return Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(normal, origin);
  }
}
public class ProjectLocationAccessor : ProjectLocationAccessorBase {
  public ProjectLocationAccessor() {}
  public Autodesk.Revit.DB.ProjectPosition GetProjectPositionAt(Autodesk.Revit.DB.ProjectLocation location, Autodesk.Revit.DB.XYZ point)
  {
    return location.GetProjectPosition(point);
  }
  public Autodesk.Revit.DB.SiteLocation GetSiteLocationOf(Autodesk.Revit.DB.ProjectLocation location)
  {
    return location.GetSiteLocation();
  }
}
public class CategoryVisibilityAccessor : CategoryVisibilityBase {
  public CategoryVisibilityAccessor() {}
  /// <summary>
  /// Revit stores a hidden flag per category, so visibility is reported as its negation.
  /// SetCategoryVisible writes the inverse the same way, and Revit requires an open transaction for
  /// that write.
  /// </summary>
  public bool IsCategoryVisible(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.Category category)
  {
    return !view.GetCategoryHidden(category.Id);
  }
  public void SetCategoryVisible(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.Category category, bool visible)
  {
    view.SetCategoryHidden(category.Id, !visible);
  }
}
/// <summary>
/// Revit's Asset derives from AssetProperties, so this class reuses the collection wrapper and only
/// adds the IAsset interface.
/// </summary>
public class AssetWrapper : AssetPropertiesWrapper, IAsset, IAssetPropertyCollection, IAssetProperty {
  public AssetWrapper(Autodesk.Revit.DB.Visual.Asset wrappedProperty) : base(wrappedProperty) {}
}
public class AssetPropertiesWrapper : AssetPropertyWrapper, IAssetPropertyCollection, IAssetProperty
{
  /// <summary>
  /// Keeps the same object as the base class field, but typed as AssetProperties so Size and the
  /// indexers are reachable.
  /// </summary>
  readonly Autodesk.Revit.DB.Visual.AssetProperties property;
  public AssetPropertiesWrapper(Autodesk.Revit.DB.Visual.AssetProperties wrappedProperty) : base(wrappedProperty)
  {
    property = wrappedProperty;
  }
  public int Count {
    get {
      return property.Size;
    }
  }
  /// <summary>
  /// Both indexers are explicit interface members, so they can only be called through an
  /// IAssetPropertyCollection reference. Each access builds a new wrapper through WrapProperty, so
  /// two reads of the same index give different wrapper objects.
  /// </summary>
  IAssetProperty IAssetPropertyCollection.this[int index]
  {
    get {
      return AssetPropertyWrapper.WrapProperty(property[index]);
    }
  }
  IAssetProperty IAssetPropertyCollection.this[string name]
  {
    get {
      return AssetPropertyWrapper.WrapProperty(property[name]);
    }
  }
}
public class AssetPropertyWrapper : IAssetProperty
{
  readonly Autodesk.Revit.DB.Visual.AssetProperty wrappedProperty;
  public AssetPropertyWrapper(Autodesk.Revit.DB.Visual.AssetProperty wrappedProperty)
  {
    this.wrappedProperty = wrappedProperty;
  }
  public string Name {
    get {
      return wrappedProperty.Name;
    }
  }
  public int ConnectedPropertyCount {
    get {
      return wrappedProperty.NumberOfConnectedProperties;
    }
  }
  /// <summary>
  /// Each connected Revit property is wrapped through WrapProperty, and the results are copied into
  /// a new list, so later changes on the Revit side are not reflected in it.
  /// </summary>
  public System.Collections.Generic.IList<IAssetProperty> GetAllConnectedProperties()
  {
    System.Collections.Generic.IEnumerable<IAssetProperty> enumerable = System.Linq.Enumerable.Select(wrappedProperty.GetAllConnectedProperties(), new System.Func<Autodesk.Revit.DB.Visual.AssetProperty, IAssetProperty>(WrapProperty));
    return System.Linq.Enumerable.ToList(enumerable);
  }
  public IAssetProperty GetConnectedPropertyAt(int index)
  {
    return WrapProperty(wrappedProperty.GetConnectedProperty(index));
  }
  public IAssetProperty GetConnectedPropertyByName(string name)
  {
    return WrapProperty(wrappedProperty.GetConnectedProperty(name));
  }
  public string ToDisplayString()
  {
    return wrappedProperty.ToString();
  }
  /// <summary>
  /// Chooses the wrapper class from the property's Type tag and casts to the matching Revit
  /// subtype. Double44, List, Time and Unknown have no typed wrapper and get the plain base
  /// wrapper. A null property gives null rather than throwing.
  /// </summary>
  public static IAssetProperty WrapProperty(Autodesk.Revit.DB.Visual.AssetProperty property)
  {
    if (object.ReferenceEquals(property, null)) {
      return null;
    }
    switch (property.Type) {
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Asset: return new AssetWrapper((Autodesk.Revit.DB.Visual.Asset)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Boolean: return new BooleanAssetProperty((Autodesk.Revit.DB.Visual.AssetPropertyBoolean)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Distance: return new DistanceAssetProperty((Autodesk.Revit.DB.Visual.AssetPropertyDistance)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Double: return new DoubleAssetProperty((Autodesk.Revit.DB.Visual.AssetPropertyDouble)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_DoubleArray2d: return new DoubleArray2dAssetProperty((Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray2d)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_DoubleArray3d: return new DoubleArray3dAssetProperty((Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray3d)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_DoubleArray4d: return new DoubleArray4dProperty((Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Double44: return new AssetPropertyWrapper(property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Enum: return new EnumProperty((Autodesk.Revit.DB.Visual.AssetPropertyEnum)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Float: return new FloatProperty((Autodesk.Revit.DB.Visual.AssetPropertyFloat)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_FloatArray: return new FloatArrayProperty((Autodesk.Revit.DB.Visual.AssetPropertyFloatArray)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Integer: return new IntegerProperty((Autodesk.Revit.DB.Visual.AssetPropertyInteger)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_List: return new AssetPropertyWrapper(property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Int64: return new Int64Property((Autodesk.Revit.DB.Visual.AssetPropertyInt64)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Properties: return new AssetPropertiesWrapper((Autodesk.Revit.DB.Visual.AssetProperties)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Reference: return new ReferenceProperty((Autodesk.Revit.DB.Visual.AssetPropertyReference)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_String: return new StringProperty((Autodesk.Revit.DB.Visual.AssetPropertyString)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Time: return new AssetPropertyWrapper(property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_UInt64: return new UInt64Property((Autodesk.Revit.DB.Visual.AssetPropertyUInt64)property);
      case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_Unknown: return new AssetPropertyWrapper(property);
      // A Type value not listed above throws an ArgumentException whose message and parameter name
      // are read from EmbeddedStringTable at offsets 1 and 26.
      default: throw new System.ArgumentException(EmbeddedStringTable.ReadStringAt(1), EmbeddedStringTable.ReadStringAt(26));
    }
  }
}
public class BooleanAssetProperty : AssetPropertyWrapper, IBooleanAssetProperty, IAssetProperty {
  /// <summary>
  /// Each typed wrapper keeps its own field of the specific Revit subtype, so Value can be read
  /// without a cast. The base class field still serves Name and the connected-property calls.
  /// </summary>
  readonly Autodesk.Revit.DB.Visual.AssetPropertyBoolean wrappedProperty;
  public BooleanAssetProperty(Autodesk.Revit.DB.Visual.AssetPropertyBoolean wrappedProperty) : base(wrappedProperty)
  {
    this.wrappedProperty = wrappedProperty;
  }
  public bool Value {
    get {
      return wrappedProperty.Value;
    }
  }
}
public class DistanceAssetProperty : AssetPropertyWrapper, IDistanceAssetProperty, IAssetProperty {
  readonly Autodesk.Revit.DB.Visual.AssetPropertyDistance wrappedProperty;
  public DistanceAssetProperty(Autodesk.Revit.DB.Visual.AssetPropertyDistance wrappedProperty) : base(wrappedProperty)
  {
    this.wrappedProperty = wrappedProperty;
  }
  public double Value {
    get {
      return wrappedProperty.Value;
    }
  }
  /// <summary>
  /// Reports the unit the distance is displayed in, while Value returns the stored number
  /// unchanged.
  /// </summary>
  public Autodesk.Revit.DB.DisplayUnitType DisplayUnitType {
    get {
      return wrappedProperty.DisplayUnitType;
    }
  }
}
public class DoubleAssetProperty : AssetPropertyWrapper, IDoubleAssetProperty, IAssetProperty {
  readonly Autodesk.Revit.DB.Visual.AssetPropertyDouble wrappedProperty;
  public DoubleAssetProperty(Autodesk.Revit.DB.Visual.AssetPropertyDouble wrappedProperty) : base(wrappedProperty)
  {
    this.wrappedProperty = wrappedProperty;
  }
  public double Value {
    get {
      return wrappedProperty.Value;
    }
  }
}
internal class EmbeddedStringTable {
  /// <summary>
  /// Filled once by the static constructor from a manifest resource. Each ReadStringAt call indexes
  /// into these bytes, so a failed load makes every lookup fail.
  /// </summary>
  internal static readonly byte[] StringData;
  static EmbeddedStringTable()
  {
    if (StringData == null) {
      // The resource name is stored as Base64 text and turned back into a UTF-8 string before the
      // lookup, and the stream is then decoded with the same 97L constant used by the assembly
      // loader.
      string name = "RW5zY2FwZS5SZXZpdC5SZXZpdEFwaS5SZXZpdDIwMTgk";
      byte[] bytes = System.Convert.FromBase64String(name);
      name = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
      System.IO.Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
      StringData = StreamDecoder.DecryptOrFallback(97L, manifestResourceStream);
    }
  }
  /// <summary>
  /// Reads a length prefix at the given byte offset, then that many bytes as UTF-16. A top bit of 0
  /// means one length byte, a top bit of 1 followed by 0 means two bytes, and 1 followed by 1 means
  /// four bytes, with the marker bits masked off.
  /// </summary>
  internal static string ReadStringAt(int offset)
  {
    int num = 0;
    if ((StringData[offset] & 128) == 0) {
      num = StringData[offset];
      ++offset;
    } else if ((StringData[offset] & 64) == 0) {
      // The -129 mask clears bit 7, and the four-byte branch's -193 mask clears bits 7 and 6. For
      // example, prefix bytes 0x81 0x02 give (0x01 << 8) | 0x02 = 258 bytes, which is 129 UTF-16
      // characters.
      num = ((StringData[offset] & -129) << 8);
      num |= StringData[offset + 1];
      offset += 2;
    } else {
      num = ((StringData[offset] & -193) << 24);
      num |= StringData[offset + 1] << 16;
      num |= StringData[offset + 2] << 8;
      num |= StringData[offset + 3];
      offset += 4;
    }
    // A zero length returns an empty string without touching the bytes after the prefix.
    if (num < 1) {
      return string.Empty;
    }
    string str = System.Text.Encoding.Unicode.GetString(StringData, offset, num);
    // Interning makes repeated reads of the same offset return one shared string instance.
    return string.Intern(str);
  }
}
public class DoubleArray2dAssetProperty : AssetPropertyWrapper, IDoubleArray2dAssetProperty, IAssetProperty {
  readonly Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray2d wrappedProperty;
  public DoubleArray2dAssetProperty(Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray2d wrappedProperty) : base(wrappedProperty)
  {
    this.wrappedProperty = wrappedProperty;
  }
  public Autodesk.Revit.DB.DoubleArray Value {
    get {
      return wrappedProperty.Value;
    }
  }
}
public class DoubleArray3dAssetProperty : AssetPropertyWrapper, IDoubleArray3dAssetProperty, IAssetProperty {
  readonly Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray3d wrappedProperty;
  public DoubleArray3dAssetProperty(Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray3d wrappedProperty) : base(wrappedProperty)
  {
    this.wrappedProperty = wrappedProperty;
  }
  public System.Collections.Generic.IList<double> Value {
    get {
      // Unlike the 2d wrapper, which returns Revit's DoubleArray, this reads the value through
      // GetValueAsDoubles and returns it as a list of doubles.
      return wrappedProperty.GetValueAsDoubles();
    }
  }
}
}
