/*
 * Wraps a Ruby model object held in Value and exposes it to .NET, with each member calling a Ruby
 * method by name through RubyApi.CallMethod on the shared interpreter. Results come back as new
 * wrapper objects, GLM vectors or matrices, strings, or booleans. Many members first call
 * "active_model" on Value and then work on the object that returns. The scattered-instance queries
 * read a Ruby constant hash, SketchupModel::GROUPS, keyed by the active model's object_id. Each of
 * its values maps definitions to arrays of instance records, and each record's transformation is
 * turned into a mat4. A nil reply from Ruby becomes null or an empty array, or the item is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Common;
using GlmSharp;

namespace RubyBindings
{
	internal class Model : ILayerBase, IBlockArgument
	{
		/// <summary>
		/// Interned once and reused for every definition that GetDefinitionOfEntity checks.
		/// </summary>
		private static readonly RubyId instancesId = (RubyId)"instances";

		public Model (RubyValue value) : base (value)
		{
		}

		public IAttributeDictionary AttributeDictionary (string name, bool create = false)
		{
			// The create flag goes straight to Ruby. A nil reply becomes null rather than an empty
			// StringMap, so callers must check for it.
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"attribute_dictionary", (RubyValue)name, (RubyValue)create);
			if (retVal == RubyValue.Nil)
			{
				return null;
			}
			return new StringMap (retVal);
		}

		public Tuple<dvec3, dvec3> Bounds
		{
			get
			{
				// The bounds object is fetched once, so min and max come from the same box.
				RubyValue bounds = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"bounds");
				dvec3 min = VectorConverter.FromRubyVector (RubyApi.CallMethod (RubyApi.Interpreter, bounds, (RubyId)"min"));
				dvec3 max = VectorConverter.FromRubyVector (RubyApi.CallMethod (RubyApi.Interpreter, bounds, (RubyId)"max"));
				return new Tuple<dvec3, dvec3> (min, max);
			}
		}

		public IFaceCollection Entities
		{
			get
			{
				return new FaceCollection (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"entities"));
			}
		}

		public IArgument Layers
		{
			get
			{
				return new LayerList (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"layers"));
			}
		}

		public IPageCollection Pages
		{
			get
			{
				return new PageCollection (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"pages"));
			}
		}

		public mat4 EditTransform
		{
			get
			{
				return Mat4Converter.FromRubyMatrix (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"edit_transform"));
			}
		}

		public IObserverSet Selection
		{
			get
			{
				return new ObserverSet (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"selection"));
			}
		}

		public string Title
		{
			get
			{
				return (string) RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"title");
			}
		}

		public string Path
		{
			get
			{
				return (string) RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"path");
			}
		}

		public IMaterialList Materials
		{
			get
			{
				return new MaterialList (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"materials"));
			}
		}

		public IMeasurable ShadowInfo
		{
			get
			{
				return new Measurement (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"shadow_info"));
			}
		}

		public IRenderingOptions RenderingOptions
		{
			get
			{
				return new EntityHandle (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"rendering_options"));
			}
		}

		public void AddObserver (RubyObject2 observer)
		{
			RubyValue rObserver = ClassBinding.WrapObject (observer);
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"add_observer", rObserver);
		}
		public void RemoveObserver (RubyObject2 observer)
		{
			RubyValue rObserver = ClassBinding.WrapObject (observer);
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"remove_observer", rObserver);
		}

		/// <summary>
		/// Unlike the RubyObject2 overload, this one wraps through RubyClassRegistration and
		/// registers on the object that active_model returns, not on Value itself.
		/// </summary>
		public void AddObserver (RubyObject observer)
		{
			RubyValue rObserver = RubyClassRegistration.Wrap (observer);
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"add_observer", rObserver);
		}
		public void RemoveObserver (RubyObject observer)
		{
			RubyValue rObserver = RubyClassRegistration.Wrap (observer);
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"remove_observer", rObserver);
		}

		/// <summary>
		/// Follows the same active_model path as the RubyObject overloads, but wraps the observer
		/// with PageBinding.
		/// </summary>
		public void AddObserver(IPageHandle observer)
		{
			RubyValue rObserver = PageBinding.Wrap(observer);
			RubyValue model = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue retVal = RubyApi.CallMethod(RubyApi.Interpreter, model, (RubyId)"add_observer", rObserver);
		}

		public void RemoveObserver(IPageHandle observer)
		{
			RubyValue rObserver = PageBinding.Wrap(observer);
			RubyValue model = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue retVal = RubyApi.CallMethod(RubyApi.Interpreter, model, (RubyId)"remove_observer", rObserver);
		}

		public void SelectTool (ViewHandle tool)
		{
			RubyValue value = RubyBindings2.WrapObject (tool);
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"select_tool", value);
		}

		public bool PushTool (ViewHandle tool)
		{
			RubyValue value = RubyBindings2.WrapObject (tool);
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			// The reply is cast to bool, so a non-boolean reply from select_tool would make the
			// cast fail.
			return (bool) RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"select_tool", value);
		}

		public void PopTool ()
		{
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			// select_tool is called with no tool argument.
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"select_tool");
		}

		public FaceDefinition[] Definitions ()
		{
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue[] definitions = (RubyValue[]) RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"definitions");
			// Each definition is wrapped as a ComponentDefinition, in the same order as the Ruby
			// array.
			return definitions.Select(d => (FaceDefinition)new ComponentDefinition(d)).ToArray();
		}

		public FaceDefinition GetDefinitionOfEntity (IDeletable entity)
		{
			// Throws InvalidCastException if the entity does not implement IEntityHandle2.
			RubyValue rEntity = ((IEntityHandle2)entity).Value;
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue[] definitions = (RubyValue[]) RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"definitions");
			// This is a linear search. Each definition's instances array is fetched and checked
			// for the entity's RubyValue, and the first match wins. The cost grows with
			// definitions times instances, and the method returns null if no definition holds the
			// entity.
			foreach (RubyValue def in definitions)
			{
				var array = (RubyValue[]) RubyApi.CallMethod (RubyApi.Interpreter, def, instancesId);
				if (array.Contains(rEntity))
				{
					return new ComponentDefinition (def);
				}
			}
			return null;
		}

		public IDeletable[] ActivePath ()
		{
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_path");
			// A nil path gives an empty array, so callers can loop without checking for null.
			if (retVal == RubyValue.Nil)
			{
				return new IDeletable[0];
			}
			return Array.ConvertAll<RubyValue, IDeletable> ((RubyValue[]) retVal, RubyEntity.WrapEntity);
		}

		public vec4? ActiveSectionPlane ()
		{
			// The local named model holds the active view, and the section plane is read from that
			// view.
			RubyValue model = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_view");
			RubyValue sectionPlane = RubyApi.CallMethod (RubyApi.Interpreter, model, (RubyId)"sectionplane");
			if (sectionPlane == RubyValue.Nil)
			{
				return null;
			}
			RubyValue[] retVal = (RubyValue[]) RubyApi.CallMethod (RubyApi.Interpreter, sectionPlane, (RubyId)"sectionplane");
			// Any reply that is not exactly four numbers counts as no plane. The doubles are
			// narrowed to float on return.
			if (retVal.Length != 4)
			{
				return null;
			}
			double[] ret1 = Array.ConvertAll (retVal, d => (double) d);
			return new vec4 ((float)ret1[0], (float)ret1[1], (float)ret1[2], (float)ret1[3]);
		}

		/// <summary>
		/// Builds a map from each definition to its transforms across all groups. Suppose
		/// definition D has 2 transforms in group A and 3 in group B: the second visit concatenates
		/// them, giving 5. The merge depends on ComponentDefinition equality matching two wrappers
		/// of the same Ruby value.
		/// </summary>
		public Dictionary<FaceDefinition, mat4[]> GetSkatteredInstances ()
		{
			Dictionary<FaceDefinition, mat4[]> retVal = new Dictionary<FaceDefinition, mat4[]> ();
			RubyValue groups = GetModelGroups ();
			if (groups != RubyValue.Nil)
			{
				RubyApi.Interpreter.rb_hash_foreach (groups, (groupKey, definitionHash, data) => {
					RubyApi.Interpreter.rb_hash_foreach (definitionHash, (hashDefinition, instanceTransformationArray, _) => {
						mat4 [] transformations = GetInstances (instanceTransformationArray);
						FaceDefinition nextDefinition = new ComponentDefinition (hashDefinition);
						mat4 [] ret;
						if (retVal.TryGetValue (nextDefinition, out ret))
						{
							transformations = ret.Concat (transformations).ToArray ();
						}
						retVal[nextDefinition] = transformations;
						// Returning 0 from an rb_hash_foreach callback lets the iteration
						// continue.
						return 0;
					}, RubyValue.Nil);
					return 0;
				}, RubyValue.Nil);
			}
			return retVal;
		}

		public mat4 [] GetSkatteredInstances (FaceDefinition definition)
		{
			List<mat4> retVal = new List<mat4> ();
			RubyValue groups = GetModelGroups ();
			if (groups != RubyValue.Nil)
			{
				RubyApi.Interpreter.rb_hash_foreach (groups, (groupKey, definitionHash, _) => {
					// Uses the definition's Ruby value as the key into each group's hash. Groups
					// without that key add nothing.
					RubyValue instanceTransformationArray = RubyApi.Interpreter.rb_hash_aref (definitionHash, ((IEntityHandle2)definition).Value);
					if (instanceTransformationArray != RubyValue.Nil)
					{
						mat4 [] transformations = GetInstances (instanceTransformationArray);
						retVal.AddRange (transformations);
					}
					return 0;
				}, RubyValue.Nil);
			}
			return retVal.ToArray();
		}

		public FaceDefinition CreateDefinition (String name)
		{
			RubyValue entities = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			// Calls definitions with a name argument and wraps the reply through WrapEntity. The
			// cast throws if the wrapper is not a ComponentDefinition, and a null wrapper raises
			// the exception below.
			ComponentDefinition newDefinition = (ComponentDefinition)RubyEntity.WrapEntity (RubyApi.CallMethod (RubyApi.Interpreter, entities, (RubyId)"definitions", (RubyValue)name));
			if (newDefinition == null)
			{
				throw new Exception ("Can't create new definition");
			}
			return newDefinition;
		}

		public IComponentInstance CreateInstance (FaceDefinition definition, mat4 transformation)
		{
			// Despite its name, entities holds the active model, and add_instance is called on it.
			RubyValue entities = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			RubyValue trans = Mat4Converter.ToRubyMatrix (transformation);
			return new ComponentInstance2 (RubyApi.CallMethod (RubyApi.Interpreter, entities, (RubyId)"add_instance", ((IEntityHandle2)definition).Value, trans));
		}

		public void PlaceComponent (FaceDefinition definition, bool repeat)
		{
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"place_component", ((IEntityHandle2)definition).Value, (RubyValue)repeat);
		}

		public bool StartOperation (string name, bool transparent)
		{
			// Sends name, true, false and transparent as four positional arguments.
			return (bool) RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"start_operation", (RubyValue)name, RubyValue.True, RubyValue.False, (RubyValue)transparent);
		}

		public bool AbortOperation()
		{
			return (bool) RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"abort_operation");
		}

		public bool CommitOperation ()
		{
			return (bool) RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"commit_operation");
		}

		public void CloseActive ()
		{
			RubyValue retVal = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"close_active");
		}

		public dvec3? RayTest (dvec3 point, dvec3 direction)
		{
			// The ray is a two-element Ruby array: the point converted by VectorConverter and the
			// direction converted by Vec3Converter.
			RubyValue rPoint = RubyApi.Interpreter.rb_ary_new_from_values (2, new RubyValue[] { VectorConverter.ToRubyVector (point), Vec3Converter.ToRubyVector (direction) });
			RubyValue rStopFirstIntersection = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"raytest", rPoint, RubyValue.True);
			if (rStopFirstIntersection == RubyValue.Nil)
			{
				return null;
			}
			// A nil reply means no hit. Otherwise element 0 of the reply is converted as the hit
			// point.
			return VectorConverter.FromRubyVector (((RubyValue[]) rStopFirstIntersection)[0]);
		}

		public IRubyArgument ActiveView
		{
			get
			{
				return new RubyVectorObject (RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_view"));
			}
		}

		private mat4[] GetInstances (RubyValue instanceTransformationArray)
		{
			// Each record is a Ruby hash, and the transform is read under one key taken from
			// StringTable entry 1379.
			return Array.ConvertAll ((RubyValue[])instanceTransformationArray, t => Mat4Converter.FromRubyMatrix (RubyApi.Interpreter.rb_hash_aref (t, (RubyValue)(RubyId)StringTable.GetString (1379))));
		}

		private RubyValue GetModelGroups ()
		{
			// Each constant is checked with const_defined? before rb_const_get, because
			// rb_const_get raises NameError for a missing constant. Any missing level returns Nil
			// instead.
			if ((bool)RubyApi.CallMethod (RubyApi.Interpreter, RubyApi.Object, (RubyId)"const_defined?", (RubyValue)"SketchupModel"))
			{
				RubyValue c_SketchupModel = RubyApi.Interpreter.rb_const_get (RubyApi.Object, (RubyId)"SketchupModel");
				if ((bool)RubyApi.CallMethod (RubyApi.Interpreter, c_SketchupModel, (RubyId)"const_defined?", (RubyValue)"GROUPS"))
				{
					RubyValue c_Groups = RubyApi.Interpreter.rb_const_get (c_SketchupModel, (RubyId)"GROUPS");
					// The lookup is keyed by the active model's object_id and may still give Nil
					// when GROUPS has no entry for that model.
					return RubyApi.Interpreter.rb_hash_aref (c_Groups, GetActiveModelId ());
				}
			}
			return RubyValue.Nil;
		}

		private RubyValue GetActiveModelId ()
		{
			RubyValue activeModel = RubyApi.CallMethod (RubyApi.Interpreter, Value, (RubyId)"active_model");
			return RubyApi.CallMethod (RubyApi.Interpreter, activeModel, (RubyId)"object_id");
		}

		public static IBlockArgument Wrap (RubyValue value)
		{
			// A nil value gives null, so no Model ever wraps nil.
			if (value != RubyValue.Nil)
			{
				return new Model (value);
			}
			return null;
		}
	}
}
