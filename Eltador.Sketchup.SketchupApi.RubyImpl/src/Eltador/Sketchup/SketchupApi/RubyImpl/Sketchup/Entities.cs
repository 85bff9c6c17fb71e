/*
 * Wraps a Ruby entities collection. It lists contents through Entity.Create, attaches observers
 * through their EntitiesObserver Ruby objects and adds geometry. It also erases entities and
 * resolves its owner as the model or a component definition. Wrapper arguments are unwrapped by
 * casting to RubyInstance.
 */
using System;

using GlmSharp;

using Eltador.Ruby;

using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	class Entities : RubyInstance, IEntities
	{
		public Entities(RubyValue value)
			: base(value)
		{
		}

		static readonly RubyId IdToArray = "to_a";

		/// <summary>
		/// Entity.Create chooses the wrapper type for each Ruby entity.
		/// </summary>
		public IEntity[] ToArray()
		{
			var entityValues = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdToArray);
			return Array.ConvertAll(entityValues, Entity.Create);
		}

		/// <summary>
		/// The observer is turned into its Ruby object through EntitiesObserver.GetRubyValue;
		/// RemoveObserver builds the Ruby object the same way.
		/// </summary>
		public void AddObserver(IEntitiesObserver observer)
		{
			var rbObserver = EntitiesObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, this.Value, "add_observer", rbObserver);
		}

		public void RemoveObserver(IEntitiesObserver observer)
		{
			var rbObserver = EntitiesObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, this.Value, "remove_observer", rbObserver);
		}

		/// <summary>
		/// Erases all existing contents first, then adds the mesh. triangleIndices index into
		/// points, and PolygonMesh.ToRuby builds the Ruby mesh.
		/// </summary>
		public void ClearAndAddFaces(dvec3[] points, int[] triangleIndices)
		{
			RubyApi.rb_funcallv(RubyApi.Do, this.Value, "clear!");
			RubyApi.rb_funcallv(RubyApi.Do, this.Value, "add_faces_from_mesh", PolygonMesh.ToRuby(points, triangleIndices));
		}

		/// <summary>
		/// Draws the 12 edges of an axis-aligned box. Each of the 8 corners adds one line toward
		/// max on every axis where it sits at min. For example, corner 0 (all min) adds 3 lines,
		/// corner 3 (max x and y, min z) adds only its z line, and corner 7 adds none. That gives 4
		/// corners at min per axis, times 3 axes, for 12 lines with none duplicated.
		/// </summary>
		public void AddBoundingBoxEdges(dvec3 min, dvec3 max)
		{
			RubyValue CreatePoint(bool useMaxX, bool useMaxY, bool useMaxZ)
			{
				var x = useMaxX ? max.x : min.x;
				var y = useMaxY ? max.y : min.y;
				var z = useMaxZ ? max.z : min.z;
				return Geom.Point3D.ToRuby(new dvec3(x, y, z));
			}

			void SetLines(bool useMaxX, bool useMaxY, bool useMaxZ)
			{
				RubyValue p1 = CreatePoint(useMaxX, useMaxY, useMaxZ);

				if (!useMaxX)
				{
					RubyValue p2 = CreatePoint(true, useMaxY, useMaxZ);
					RubyApi.rb_funcallv(RubyApi.Do, this.Value, "add_line", p1, p2);
				}

				if (!useMaxY)
				{
					RubyValue p2 = CreatePoint(useMaxX, true, useMaxZ);
					RubyApi.rb_funcallv(RubyApi.Do, this.Value, "add_line", p1, p2);
				}

				if (!useMaxZ)
				{
					RubyValue p2 = CreatePoint(useMaxX, useMaxY, true);
					RubyApi.rb_funcallv(RubyApi.Do, this.Value, "add_line", p1, p2);
				}
			}

			// Bits 0, 1 and 2 of i select max on x, y and z, so the loop visits every corner once.
			for (int i = 0; i < 8; i++)
			{
				bool maxX = (i & 1) != 0;
				bool maxY = (i & 2) != 0;
				bool maxZ = (i & 4) != 0;

				SetLines(maxX, maxY, maxZ);
			}
		}

		public IComponentInstance AddInstance(IComponentDefinition definition, dmat4 transformation)
		{
			// definition must derive from RubyInstance, or the cast throws InvalidCastException.
			RubyValue cd = ((RubyInstance)definition).Value;
			RubyValue rbtransformation = Geom.Transformation.ToRuby(transformation);
			return new ComponentInstance(RubyApi.rb_funcallv(RubyApi.Do, this.Value, "add_instance", cd, rbtransformation));
		}

		public void EraseEntities(params IEntity[] entities)
		{
			//do not pass array since Sketchup.erase_entities is variable argument and will flatten arrays
			var rbvalues = Array.ConvertAll(entities, entity => ((RubyInstance)entity).Value);
			RubyApi.rb_funcallv(RubyApi.Do, this.Value, "erase_entities", rbvalues);
		}

		/// <summary>
		/// Compares the collection's parent with the model. If they match, the parent is the model;
		/// otherwise it is treated as a component definition.
		/// </summary>
		public IEntitiesHost Parent
		{
			get 
			{
				RubyValue model = RubyApi.rb_funcallv(RubyApi.Do, this.Value, "model");
				RubyValue entitiesParent = RubyApi.rb_funcallv(RubyApi.Do, this.Value, "parent");

				if (entitiesParent == model)
					return new Model(model);
				else
					return new ComponentDefinition(entitiesParent);
			}
		}
	}
}
