/*
 * Data holders for a scene: a geographic location, five light kinds sharing one base, a mutable
 * material record of shader providers, and scene nodes. Lights and scene nodes point to geometry
 * and materials by VgsId, not by object reference. The location and light types are fixed once
 * constructed. Material and SceneNode are changed through setters. Arrays given to MeshLight,
 * IesLight and SceneNode are stored as the same reference, not copied. A caller that later changes
 * such an array therefore changes what the object returns.
 */
using System;
using GlmSharp;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
  /// <summary>
  /// Every value is fixed by the constructor. Its parameters take latitude before longitude and
  /// northAngle last, which differs from the order of the fields.
  /// </summary>
  public sealed class Location
  {
    private readonly string name;

    private readonly bool active;

    private readonly DateTimeOffset localTime;

    private readonly double northAngle;

    private readonly double longitude;

    private readonly double latitude;

    public Location(string name, bool active, DateTimeOffset localTime, double latitude, double longitude, double northAngle)
    {
      this.name = name;
      this.active = active;
      this.localTime = localTime;
      this.latitude = latitude;
      this.longitude = longitude;
      this.northAngle = northAngle;
    }

    public string Name
    {
      get { return this.name; }
    }

    public bool Active
    {
      get { return this.active; }
    }

    public DateTimeOffset LocalTime
    {
      get { return this.localTime; }
    }

    public double NorthAngle
    {
      get { return this.northAngle; }
    }

    public double Longitude
    {
      get { return this.longitude; }
    }

    public double Latitude
    {
      get { return this.latitude; }
    }
  }
  
  /// <summary>
  /// Holds the id, brightness, unit and color that each light subclass passes up through its
  /// constructor. Each subclass adds only the geometry its kind needs.
  /// </summary>
  public abstract class LightBase
  {
    private readonly VgsId id;

    private readonly double brightness;

    private readonly Priority unit;

    private readonly dvec3 color;

    protected LightBase(VgsId id, double brightness, Priority unit, dvec3 color)
    {
      this.id = id;
      this.brightness = brightness;
      this.unit = unit;
      this.color = color;
    }

    public VgsId Id
    {
      get { return this.id; }
    }

    public double Brightness
    {
      get { return this.brightness; }
    }

    public Priority Unit
    {
      get { return this.unit; }
    }

    public dvec3 Color
    {
      get { return this.color; }
    }
  }
  
  public sealed class SpotLight : LightBase
  {
    private readonly dvec3 position;

    private readonly dvec3 direction;

    private readonly double innerAngle;

    private readonly double outerAngle;

    /// <summary>
    /// Parameter order differs from the base: color comes after position and direction, and the two
    /// angles come last.
    /// </summary>
    public SpotLight(VgsId id, double brightness, Priority unit, dvec3 position, dvec3 direction, dvec3 color, double innerAngle, double outerAngle)
        : base(id, brightness, unit, color)
    {
      this.position = position;
      this.direction = direction;
      this.innerAngle = innerAngle;
      this.outerAngle = outerAngle;
    }

    public dvec3 Position
    {
      get { return this.position; }
    }

    public dvec3 Direction
    {
      get { return this.direction; }
    }

    public double InnerAngle
    {
      get { return this.innerAngle; }
    }

    public double OuterAngle
    {
      get { return this.outerAngle; }
    }
  }
  
  public sealed class PointLight : LightBase
  {
    private readonly dvec3 position;

    public PointLight(VgsId id, double brightness, Priority unit, dvec3 position, dvec3 color)
        : base(id, brightness, unit, color)
    {
      this.position = position;
    }

    public dvec3 Position
    {
      get { return this.position; }
    }
  }
  
  public sealed class DirectionalLight : LightBase
  {
    private readonly dvec3 direction;

    public DirectionalLight(VgsId id, double brightness, Priority unit, dvec3 direction, dvec3 color)
        : base(id, brightness, unit, color)
    {
      this.direction = direction;
    }

    public dvec3 Direction
    {
      get { return this.direction; }
    }
  }
  
  public sealed class MeshLight : LightBase
  {
    private readonly dmat4 transform;

    private readonly VgsId tessellationId;

    /// <summary>
    /// Holds the caller's array itself, so later edits to that array show through MaterialIds.
    /// </summary>
    private readonly VgsId[] materialIds;

    public MeshLight(VgsId id, double brightness, Priority unit, dmat4 transform, dvec3 color, VgsId tessellationId, VgsId[] materialIds)
        : base(id, brightness, unit, color)
    {
      this.transform = transform;
      this.tessellationId = tessellationId;
      this.materialIds = materialIds;
    }

    public dmat4 Transform
    {
      get { return this.transform; }
    }

    public VgsId TessellationId
    {
      get { return this.tessellationId; }
    }

    public VgsId[] MaterialIds
    {
      get { return this.materialIds; }
    }
  }
  
  public sealed class IesLight : LightBase
  {
    /// <summary>
    /// Raw bytes kept as given; nothing in this class reads or checks them.
    /// </summary>
    private readonly byte[] iesProfile;

    private readonly dmat4 transform;
    
    /// <summary>
    /// Here color follows transform, and the profile bytes come last.
    /// </summary>
    public IesLight(VgsId id, double brightness, Priority unit, dmat4 transform, dvec3 color, byte[] iesProfile)
        : base(id, brightness, unit, color)
    {
      this.transform = transform;
      this.iesProfile = iesProfile;
    }

    public byte[] IesProfile
    {
      get { return this.iesProfile; }
    }

    public dmat4 Transform
    {
      get { return this.transform; }
    }
  }
  
  /// <summary>
  /// Unlike the lights, every member is a settable property and there is no constructor. Any shader
  /// slot, Name or Attached therefore stays null until assigned.
  /// </summary>
  public class Material
  {
    /// <summary>
    /// A plain int, not the VgsId type that lights and scene nodes use in their material id arrays.
    /// </summary>
    private int id;

    private string name;

    private IValueProvider colorShader;

    private IItemProvider reflectivityShader;

    private IDetailProvider transparencyShader;

    private IResultProvider bumpShader;

    private AttachedObject attached;

    public int Id
    {
      get { return this.id; }
      set { this.id = value; }
    }

    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    public IValueProvider ColorShader
    {
      get { return this.colorShader; }
      set { this.colorShader = value; }
    }

    public IItemProvider ReflectivityShader
    {
      get { return this.reflectivityShader; }
      set { this.reflectivityShader = value; }
    }

    public IDetailProvider TransparencyShader
    {
      get { return this.transparencyShader; }
      set { this.transparencyShader = value; }
    }

    public IResultProvider BumpShader
    {
      get { return this.bumpShader; }
      set { this.bumpShader = value; }
    }

    public AttachedObject Attached
    {
      get { return this.attached; }
      set { this.attached = value; }
    }
  }
  
  public class SceneNode
  {
    private readonly VgsId id;

    /// <summary>
    /// Has no initializer and is not set by the constructor, so it holds the default VgsId until
    /// assigned.
    /// </summary>
    private VgsId tessellationId;

    /// <summary>
    /// Starts as the identity matrix rather than the all-zero default. A new node therefore applies
    /// no transformation until one is set.
    /// </summary>
    private dmat4 transform = dmat4.Identity;

    /// <summary>
    /// Starts as an empty array rather than null, so MaterialIds can be iterated on a fresh node.
    /// The setter can still replace it with null.
    /// </summary>
    private VgsId[] materialIds = new VgsId[0];

    public SceneNode(VgsId id)
    {
      this.id = id;
    }

    public VgsId Id
    {
      get { return this.id; }
    }

    public VgsId TessellationId
    {
      get { return this.tessellationId; }
      set { this.tessellationId = value; }
    }

    public dmat4 Transform
    {
      get { return this.transform; }
      set { this.transform = value; }
    }

    /// <summary>
    /// Getter and setter pass the array reference through, so callers share one array with the
    /// node.
    /// </summary>
    public VgsId[] MaterialIds
    {
      get { return this.materialIds; }
      set { this.materialIds = value; }
    }
  }
}
