/*
 * Two IIdentifierResolver strategies that turn element ids, materials and components into
 * MaterialKey values. DirectMaterialKeyMapper wraps the entity's ElementId and boxes null rather
 * than returning MaterialKey.Empty. RegisteringMaterialKeyMapper builds private key structs that
 * carry a start number and keys materials by name rather than by id. It also records in
 * RequestedMaterials the material first seen for each key, and components resolve through their
 * parent.
 */
using System.Collections.Generic;

namespace LightEditing
{
	public class DirectMaterialKeyMapper : IIdentifierResolver
	{
		public DirectMaterialKeyMapper()
		{
		}

		public MaterialKey Lookup(ElementId? id)
		{
			return new MaterialKey((object)id);
		}

		public MaterialKey Lookup(IMaterial material)
		{
			// The cast to SketchupEntity means any other IMaterial implementation throws
			// InvalidCastException, and the same holds for components below.
			return new MaterialKey((object)(material == null ? null : (ElementId?)((SketchupEntity)material).Id));
		}

		public MaterialKey Lookup(IComponent component)
		{
			return new MaterialKey((object)(component == null ? null : (ElementId?)((SketchupEntity)component).Id));
		}
	}
	
	public class RegisteringMaterialKeyMapper : IIdentifierResolver
	{
		/// <summary>
		/// Copied into every key struct this mapper builds and written out by their ToString.
		/// </summary>
		private readonly int materialsOfTheSameSketchupMaterialStartAt;
		private readonly Dictionary<MaterialKey, IMaterial> requestedMaterials = new Dictionary<MaterialKey, IMaterial>(); 
		
		public RegisteringMaterialKeyMapper(int materialsOfTheSameSketchupMaterialStartAt)
		{
			this.materialsOfTheSameSketchupMaterialStartAt = materialsOfTheSameSketchupMaterialStartAt;
		}

		public Dictionary<MaterialKey, IMaterial> RequestedMaterials
		{
			get { return requestedMaterials; }
		}

		public MaterialKey Lookup(ElementId? id)
		{
			if (!id.HasValue)
			{
				return MaterialKey.Empty;
			}
			return new MaterialKey((object)new IdMaterialKey(id.Value, materialsOfTheSameSketchupMaterialStartAt));
		}

		public MaterialKey Lookup(IMaterial material)
		{
			if (material == null)
			{
				return MaterialKey.Empty;
			}
			var id = new MaterialKey((object)new NameMaterialKey(material.Name, materialsOfTheSameSketchupMaterialStartAt));
			// When a later lookup yields an equal key, the first registered material is kept.
			if (!RequestedMaterials.ContainsKey(id))
			{
				RequestedMaterials[id] = material;
			}
			return id;
		}

		public MaterialKey Lookup(IComponent component)
		{
			// A null component, or a parent that is not an IMaterial, reaches the material
			// overload as null and yields MaterialKey.Empty.
			return Lookup(component == null ? null : ((SketchupEntity)component).Parent as IMaterial);
		}

		private struct IdMaterialKey
		{
			private readonly ElementId id;
			private readonly int materialsOfTheSameSketchupMaterialStartAt;

			public IdMaterialKey(ElementId id, int materialsOfTheSameSketchupMaterialStartAt)
			{
				this.id = id;
				this.materialsOfTheSameSketchupMaterialStartAt = materialsOfTheSameSketchupMaterialStartAt;
			}

			public override string ToString()
			{
				return string.Format(StringTable.GetString2(11809), materialsOfTheSameSketchupMaterialStartAt, id);
			}
		}

		private struct NameMaterialKey
		{
			private readonly string name;
			private readonly int materialsOfTheSameSketchupMaterialStartAt;

			public NameMaterialKey(string name, int materialsOfTheSameSketchupMaterialStartAt)
			{
				this.name = name;
				this.materialsOfTheSameSketchupMaterialStartAt = materialsOfTheSameSketchupMaterialStartAt;
			}

			public override string ToString()
			{
				return string.Format(StringTable.GetString2(11809), materialsOfTheSameSketchupMaterialStartAt, name);
			}
		}
	}
}
