using System.Runtime.Serialization;

namespace Eltador.Assets.Customization;

/// <summary>
/// Customization data of one submesh material of a placed asset; GetObjectData lists its members
/// in wire order.
/// </summary>
public interface IMaterialCustomizationData : ISerializable
{
}
