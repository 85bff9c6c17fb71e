/*
 * Puts Revit 2015 API calls behind the interfaces and base classes used by the rest of the
 * program, so callers never touch Revit types directly. Material asset data passes through
 * AssetPropertyWrapper.CreateWrapper, which picks a typed wrapper from each property's reported
 * type and recurses into child properties on demand. EmbeddedAssemblyLoader hooks the AppDomain
 * resolve events and then loads a companion assembly, which it builds from a manifest resource of
 * this assembly. ResourceStringTable decodes another manifest resource into a byte table and reads
 * length-prefixed UTF-16 strings out of it for exception messages. Both classes do their work in
 * static constructors, so it runs on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;

namespace MaterialAssets
{
	/// <summary>
	/// Can be placed only on an assembly; the constructor discards its string, so the attribute
	/// carries no readable value at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string value)
		{
		}
	}
	/// <summary>
	/// All the work happens in the static constructor. EnsureLoaded has an empty body, but calling
	/// it forces the static constructor to run first.
	/// </summary>
	internal class EmbeddedAssemblyLoader
	{
		/// <summary>
		/// Set once by the static constructor and read by OnResourceResolve; while it is null, that
		/// handler resolves nothing.
		/// </summary>
		private static readonly Assembly resourceAssembly;
		public EmbeddedAssemblyLoader()
		{
		}

		static EmbeddedAssemblyLoader()
		{
			// Both handlers must be registered before the Assembly.Load below, because the
			// requested name is only served by OnAssemblyResolve; normal probing would not find it
			// and the load would throw.
			AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.OnResourceResolve);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.OnAssemblyResolve);
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string text = EmbeddedAssemblyLoader.GetResourceAssemblyName(executingAssembly);
			resourceAssembly = Assembly.Load(text);
		}

		internal static void EnsureLoaded()
		{
		}

		private static string GetResourceAssemblyName(Assembly assembly)
		{
			string text = assembly.FullName;
			int num = text.IndexOf(',');
			if (num >= 0)
			{
				text = text.Substring(0, num);
			}
			return text + '&';
		}

		/// <summary>
		/// Answers manifest-resource lookups the runtime could not satisfy. It returns the loaded
		/// resource assembly only when one of its resource names equals the requested name exactly,
		/// using ordinal comparison. Returning null leaves the lookup unresolved.
		/// </summary>
		private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			if (EmbeddedAssemblyLoader.resourceAssembly == null)
			{
				return null;
			}
			foreach (string resourceName in EmbeddedAssemblyLoader.resourceAssembly.GetManifestResourceNames())
			{
				if (resourceName == args.Name)
				{
					return EmbeddedAssemblyLoader.resourceAssembly;
				}
			}
			return null;
		}

		/// <summary>
		/// Handles only requests whose name begins with this assembly's derived resource-assembly
		/// name; all other requests get null. The matching resource stream and the constant 97 go
		/// to AssetStreamDecoder.DecodeWithFallback, and the returned bytes are loaded as an
		/// in-memory assembly.
		/// </summary>
		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string text = EmbeddedAssemblyLoader.GetResourceAssemblyName(executingAssembly);
			if (args.Name.StartsWith(text))
			{
				Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
				byte[] rawAssembly = AssetStreamDecoder.DecodeWithFallback(97L, manifestResourceStream);
				return Assembly.Load(rawAssembly);
			}
			return null;
		}
	}
	/// <summary>
	/// Each method hands back a fresh wrapper around what Revit returns, so callers see IAsset or
	/// IAssetList rather than Revit types.
	/// </summary>
	public class AppearanceAssetProvider : AssetProviderBase
	{
		public AppearanceAssetProvider()
		{
		}

		/// <summary>
		/// The as-cast yields null for a node that is not a ContentNode, and the following GetAsset
		/// call then throws NullReferenceException.
		/// </summary>
		public IAsset GetRpcNodeAsset(Autodesk.Revit.DB.RPCNode node)
		{
			return new AssetWrapper((node as ContentNode).GetAsset());
		}

		public IAsset GetLightNodeAsset(Autodesk.Revit.DB.LightNode node)
		{
			return new AssetWrapper((node as ContentNode).GetAsset());
		}

		public IAsset GetRenderingAsset(AppearanceAssetElement element)
		{
			return new AssetWrapper(element.GetRenderingAsset());
		}

		public IAsset GetAppearanceAsset(Autodesk.Revit.DB.MaterialNode node)
		{
			return new AssetWrapper(node.GetAppearance());
		}

		public IAsset GetAppearanceOverrideAsset(Autodesk.Revit.DB.MaterialNode node)
		{
			return new AssetWrapper(node.GetAppearanceOverride());
		}

		public IAssetList GetRenderingAssets(Autodesk.Revit.ApplicationServices.Application application)
		{
			return new AssetSetWrapper(application.get_Assets((AssetType)5));
		}

		public IAssetList GetSchemaAssets(Autodesk.Revit.ApplicationServices.Application application)
		{
			return new AssetSetWrapper(application.get_Assets((AssetType)4));
		}
	}
	public class ExternalParameterFactory : ParameterFactoryBase
	{
		public ExternalParameterFactory()
		{
		}

		/// <summary>
		/// Creates a shared-parameter definition in the given collection. Name and type go into the
		/// options constructor, and the other four settings are applied through the object
		/// initializer before Create is called. The caller supplies the GUID, so it fixes the
		/// definition's identity.
		/// </summary>
		public Autodesk.Revit.DB.Definition CreateExternalDefinition(Autodesk.Revit.DB.Definitions definitions, string name, Autodesk.Revit.DB.ParameterType parameterType, string description, Guid guid, bool visible, bool userModifiable)
		{
			return definitions.Create(new ExternalDefinitonCreationOptions(name, parameterType)
			{
				Description = description,
				GUID = guid,
				Visible = visible,
				UserModifiable = userModifiable
			});
		}
	}
	public class PlaneFactory : PlaneFactoryBase
	{
		public PlaneFactory()
		{
		}

		/// <summary>
		/// The arguments pass through in the same order the Plane constructor takes them: normal
		/// first, then origin.
		/// </summary>
		public Autodesk.Revit.DB.Plane CreatePlane(Autodesk.Revit.DB.XYZ normal, Autodesk.Revit.DB.XYZ origin)
		{
			return new Autodesk.Revit.DB.Plane(normal, origin);
		}
	}
	public class CategoryVisibilityAccessor : CategoryVisibilityAccessorBase
	{
		public CategoryVisibilityAccessor()
		{
		}

		/// <summary>
		/// Both accessors pass straight through to the view's per-category visibility.
		/// </summary>
		public bool GetCategoryVisibility(View view, Category category)
		{
			return view.GetVisibility(category);
		}

		public void SetCategoryVisibility(View view, Category category, bool visible)
		{
			view.SetVisibility(category, visible);
		}
	}
	public class ProjectLocationAccessor : ProjectLocationAccessorBase
	{
		public ProjectLocationAccessor()
		{
		}

		/// <summary>
		/// Reads the position through Revit's indexed ProjectPosition property, keyed by the given
		/// point.
		/// </summary>
		public Autodesk.Revit.DB.ProjectPosition GetProjectPosition(Autodesk.Revit.DB.ProjectLocation location, Autodesk.Revit.DB.XYZ point)
		{
			return location.get_ProjectPosition(point);
		}

		public Autodesk.Revit.DB.SiteLocation GetSiteLocation(Autodesk.Revit.DB.ProjectLocation location)
		{
			return location.SiteLocation;
		}
	}
	public class TessellatedShapeCreator : GeometryCreatorBase
	{
		public TessellatedShapeCreator()
		{
		}

		public Autodesk.Revit.DB.XYZ GetFaceNormal(Autodesk.Revit.DB.PlanarFace face)
		{
			return face.Normal;
		}

		/// <summary>
		/// Each run of three entries in indices is one triangle, and each entry indexes into
		/// vertices. For example, indices {0,1,2,2,3,0} over four vertices gives triangles
		/// (v0,v1,v2) and (v2,v3,v0), which together form a quad. The length of indices must be a
		/// multiple of three, and every entry must be a valid vertex index.
		/// </summary>
		public void CreateTessellatedShape(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.XYZ[] vertices, int[] indices, string name)
		{
			TessellatedShapeBuilder tessellatedShapeBuilder = new TessellatedShapeBuilder();
			// Opens a face set that does not have to form a closed solid.
			tessellatedShapeBuilder.OpenConnectedFaceSet(false);
			for (int num = 0; num < indices.Length; num += 3)
			{
				Autodesk.Revit.DB.XYZ first = vertices[indices[num]];
				Autodesk.Revit.DB.XYZ second = vertices[indices[num + 1]];
				Autodesk.Revit.DB.XYZ third = vertices[indices[num + 2]];
				// A triangle that AddFace rejects is dropped silently, so the shape can end up
				// with fewer faces than triangles supplied.
				try
				{
					tessellatedShapeBuilder.AddFace(new TessellatedFace(new List<Autodesk.Revit.DB.XYZ>
					{
						first,
						second,
						third
					}, ElementId.InvalidElementId));
				}
				catch
				{
				}
			}
			tessellatedShapeBuilder.CloseConnectedFaceSet();
			TessellatedShapeBuilderResult result = tessellatedShapeBuilder.Build((TessellatedShapeBuilderTarget)1, (TessellatedShapeBuilderFallback)2, ElementId.InvalidElementId);
			IList<GeometryObject> geometricalObjects = result.GetGeometricalObjects();
			// The element goes into the Generic Models category. Its application id and
			// application data id are each a new random GUID string, so every call produces a
			// distinct identity. Because this changes the document, Revit requires the caller to
			// have a transaction open.
			DirectShape directShape = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel), Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
			directShape.SetShape(geometricalObjects);
			((Element)directShape).Name = name;
		}
	}
	/// <summary>
	/// The constructor passes the asset to the AssetProperties base, so an asset exposes the same
	/// indexers and size as any property collection.
	/// </summary>
	public class AssetWrapper : AssetPropertiesWrapper, IAsset, IAssetPropertyCollection, IAssetProperty
	{
		public AssetWrapper(Autodesk.Revit.Utility.Asset asset) : base(asset)
		{
		}
	}
	/// <summary>
	/// Keeps a typed reference because the base class stores the object only as AssetProperty.
	/// </summary>
	public class AssetPropertiesWrapper : AssetPropertyWrapper, IAssetPropertyCollection, IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetProperties properties;
		public AssetPropertiesWrapper(Autodesk.Revit.Utility.AssetProperties properties) : base(properties)
		{
			this.properties = properties;
		}

		public int Size
		{
			get
			{
				return this.properties.Size;
			}
		}

		/// <summary>
		/// The indexers are explicit interface members, so they can be reached only through
		/// IAssetPropertyCollection. Each access builds a new wrapper, and a null child comes back
		/// as null.
		/// </summary>
		IAssetProperty IAssetPropertyCollection.this[int index]
		{
			get
			{
				return AssetPropertyWrapper.CreateWrapper(this.properties[index]);
			}
		}

		IAssetProperty IAssetPropertyCollection.this[string name]
		{
			get
			{
				return AssetPropertyWrapper.CreateWrapper(this.properties[name]);
			}
		}
	}
	/// <summary>
	/// This class and the typed wrappers after it keep a second, typed reference to the property,
	/// so Value can be read without a cast.
	/// </summary>
	public class BooleanAssetProperty : AssetPropertyWrapper, IBooleanAssetProperty, IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetPropertyBoolean property;
		public BooleanAssetProperty(Autodesk.Revit.Utility.AssetPropertyBoolean property) : base(property)
		{
			this.property = property;
		}

		public bool Value
		{
			get
			{
				return this.property.Value;
			}
		}
	}
	public class DistanceAssetProperty : AssetPropertyWrapper, IDistanceAssetProperty, IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetPropertyDistance property;
		public DistanceAssetProperty(Autodesk.Revit.Utility.AssetPropertyDistance property) : base(property)
		{
			this.property = property;
		}

		public double Value
		{
			get
			{
				return this.property.Value;
			}
		}

		/// <summary>
		/// Reports the unit the distance is displayed in; Value is returned as stored, with no unit
		/// conversion.
		/// </summary>
		public DisplayUnitType DisplayUnit
		{
			get
			{
				return this.property.DisplayUnitType;
			}
		}
	}
	public class DoubleAssetProperty : AssetPropertyWrapper, IDoubleAssetProperty, IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetPropertyDouble property;
		public DoubleAssetProperty(Autodesk.Revit.Utility.AssetPropertyDouble property) : base(property)
		{
			this.property = property;
		}

		public double Value
		{
			get
			{
				return this.property.Value;
			}
		}
	}
	public class DoubleArray2dAssetProperty : AssetPropertyWrapper, IDoubleArray2dAssetProperty, IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetPropertyDoubleArray2d property;
		public DoubleArray2dAssetProperty(Autodesk.Revit.Utility.AssetPropertyDoubleArray2d property) : base(property)
		{
			this.property = property;
		}

		public DoubleArray Value
		{
			get
			{
				return this.property.Value;
			}
		}
	}
	public class DoubleArray3dAssetProperty : AssetPropertyWrapper, IDoubleArray3dAssetProperty, IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetPropertyDoubleArray3d property;
		public DoubleArray3dAssetProperty(Autodesk.Revit.Utility.AssetPropertyDoubleArray3d property) : base(property)
		{
			this.property = property;
		}

		/// <summary>
		/// Copies the first three elements into a new array, so changes to the returned list do not
		/// reach the asset. The underlying array must hold at least three values.
		/// </summary>
		public IList<double> Values
		{
			get
			{
				DoubleArray value = this.property.Value;
				return new double[]
				{
					value[0],
					value[1],
					value[2]
				};
			}
		}
	}
	/// <summary>
	/// Used directly for property types that have no specialised wrapper, and exposing only name,
	/// display text and connected properties.
	/// </summary>
	public class AssetPropertyWrapper : IAssetProperty
	{
		private readonly Autodesk.Revit.Utility.AssetProperty property;
		public AssetPropertyWrapper(Autodesk.Revit.Utility.AssetProperty property)
		{
			this.property = property;
		}

		public string Name
		{
			get
			{
				return this.property.Name;
			}
		}

		public int ConnectedPropertyCount
		{
			get
			{
				return this.property.NumberOfConnectedProperties;
			}
		}

		/// <summary>
		/// Builds the whole list at once, wrapping each connected property through CreateWrapper.
		/// </summary>
		public IList<IAssetProperty> GetAllConnectedProperties()
		{
			return (from connectedProperty in this.property.GetAllConnectedProperties()
			select AssetPropertyWrapper.CreateWrapper(connectedProperty)).ToList<IAssetProperty>();
		}

		public IAssetProperty GetConnectedProperty(int index)
		{
			return AssetPropertyWrapper.CreateWrapper(this.property.GetConnectedProperty(index));
		}

		public IAssetProperty GetConnectedProperty(string name)
		{
			return AssetPropertyWrapper.CreateWrapper(this.property.GetConnectedProperty(name));
		}

		public string ToDisplayString()
		{
			return this.property.ToString();
		}

		/// <summary>
		/// Chooses the wrapper class from the property's Type. For example, APT_Boolean becomes a
		/// BooleanAssetProperty. APT_Double44, APT_List, APT_Time and APT_Unknown get the plain
		/// base wrapper. A null property returns null. A type not listed throws ArgumentException,
		/// whose message and parameter name are read from string-table offsets 1 and 26.
		/// </summary>
		public static IAssetProperty CreateWrapper(Autodesk.Revit.Utility.AssetProperty property)
		{
			if (property == null)
			{
				return null;
			}
			switch (property.Type)
			{
			case AssetPropertyType.APT_Asset:
				return new AssetWrapper((Autodesk.Revit.Utility.Asset)property);
			case AssetPropertyType.APT_Boolean:
				return new BooleanAssetProperty((Autodesk.Revit.Utility.AssetPropertyBoolean)property);
			case AssetPropertyType.APT_Distance:
				return new DistanceAssetProperty((Autodesk.Revit.Utility.AssetPropertyDistance)property);
			case AssetPropertyType.APT_Double:
				return new DoubleAssetProperty((Autodesk.Revit.Utility.AssetPropertyDouble)property);
			case AssetPropertyType.APT_DoubleArray2d:
				return new DoubleArray2dAssetProperty((Autodesk.Revit.Utility.AssetPropertyDoubleArray2d)property);
			case AssetPropertyType.APT_DoubleArray3d:
				return new DoubleArray3dAssetProperty((Autodesk.Revit.Utility.AssetPropertyDoubleArray3d)property);
			case AssetPropertyType.APT_DoubleArray4d:
				return new AssetDoubleArray4dProperty((Autodesk.Revit.Utility.AssetPropertyDoubleArray4d)property);
			case AssetPropertyType.APT_Double44:
				return new AssetPropertyWrapper(property);
			case AssetPropertyType.APT_Enum:
				return new AssetEnumProperty((Autodesk.Revit.Utility.AssetPropertyEnum)property);
			case AssetPropertyType.APT_Float:
				return new AssetFloatProperty((Autodesk.Revit.Utility.AssetPropertyFloat)property);
			case AssetPropertyType.APT_FloatArray:
				return new AssetFloatArrayProperty((Autodesk.Revit.Utility.AssetPropertyFloatArray)property);
			case AssetPropertyType.APT_Integer:
				return new AssetIntegerProperty((Autodesk.Revit.Utility.AssetPropertyInteger)property);
			case AssetPropertyType.APT_List:
				return new AssetPropertyWrapper(property);
			case AssetPropertyType.APT_Int64:
				return new AssetInt64Property((Autodesk.Revit.Utility.AssetPropertyInt64)property);
			case AssetPropertyType.APT_Properties:
				return new AssetPropertiesWrapper((Autodesk.Revit.Utility.AssetProperties)property);
			case AssetPropertyType.APT_Reference:
				return new AssetReferenceProperty((Autodesk.Revit.Utility.AssetPropertyReference)property);
			case AssetPropertyType.APT_String:
				return new AssetStringProperty((Autodesk.Revit.Utility.AssetPropertyString)property);
			case AssetPropertyType.APT_Time:
				return new AssetPropertyWrapper(property);
			case AssetPropertyType.APT_UInt64:
				return new AssetUInt64Property((Autodesk.Revit.Utility.AssetPropertyUInt64)property);
			case AssetPropertyType.APT_Unknown:
				return new AssetPropertyWrapper(property);
			default:
				throw new ArgumentException(ResourceStringTable.ReadResourceString(1), ResourceStringTable.ReadResourceString(26));
			}
		}
	}
	internal class ResourceStringTable
	{
		internal static readonly byte[] resourceBytes;
		/// <summary>
		/// The resource name is built by Base64-decoding the literal and reading the bytes as
		/// UTF-8. The resource stream then goes through the same decoder and constant that the
		/// assembly loader uses.
		/// </summary>
		static ResourceStringTable()
		{
			if (ResourceStringTable.resourceBytes == null)
			{
				string text = "RW5zY2FwZS5SZXZpdC5SZXZpdEFwaS5SZXZpdDIwMTUk";
				byte[] bytes = Convert.FromBase64String(text);
				text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
				ResourceStringTable.resourceBytes = AssetStreamDecoder.DecodeWithFallback(97L, manifestResourceStream);
			}
		}

		public ResourceStringTable()
		{
		}

		/// <summary>
		/// The offset is a byte position pointing at a length prefix. If the top bit is clear, one
		/// byte gives 0–127. If the top bits are 10, two big-endian bytes with bit 7 masked give 14
		/// bits; for example, 0x81 0x02 gives 258. If the top bits are 11, four bytes with the top
		/// two bits masked give 30 bits. The length counts bytes of UTF-16LE text, so 258 bytes is
		/// 129 characters. A length below one returns an empty string. Results are interned, so
		/// repeated reads share one instance.
		/// </summary>
		internal static string ReadResourceString(int offset)
		{
			int num = 0;
			if ((ResourceStringTable.resourceBytes[offset] & 128) == 0)
			{
				num = (int)ResourceStringTable.resourceBytes[offset++];
			}
			else if ((ResourceStringTable.resourceBytes[offset] & 64) == 0)
			{
				num = ((int)(ResourceStringTable.resourceBytes[offset] & -129) << 8);
				num |= (int)ResourceStringTable.resourceBytes[offset + 1];
				offset += 2;
			}
			else
			{
				num = ((int)(ResourceStringTable.resourceBytes[offset] & -193) << 24);
				num |= (int)ResourceStringTable.resourceBytes[offset + 1] << 16;
				num |= (int)ResourceStringTable.resourceBytes[offset + 2] << 8;
				num |= (int)ResourceStringTable.resourceBytes[offset + 3];
				offset += 4;
			}
			if (num < 1)
			{
				return string.Empty;
			}
			string @string = Encoding.Unicode.GetString(ResourceStringTable.resourceBytes, offset, num);
			return string.Intern(@string);
		}
	}
}
