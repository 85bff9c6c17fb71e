/*
 * Exposes a Ruby model object through IModel. Each member calls a Ruby method on the wrapped value
 * and converts or wraps the result. Nothing is cached: properties build a new wrapper on every
 * access, and collections such as definitions or tools are fetched again on each call.
 * Render-instance queries read a nested hash. The hash comes from an optional global Common module
 * and is keyed by an id derived from the model's definitions collection. Its transformation
 * entries become dmat4 arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Model : RubyInstance, IModel, IEntitiesHost, IDisposable
    {
        /// <summary>
        /// Cached Ruby id for the "instances" method, used for every definition scanned in
        /// GetDefinitionOfEntity.
        /// </summary>
        private static readonly RubyId IdInstances = "instances";

        #region Constructors

        public Model(RubyValue value) : base(value)
        {
        }

        #endregion

        #region Public Methods

        public IAttributeDictionary AttributeDictionary(string name, bool create = false)
        {
            // The create flag is passed through to Ruby. A nil reply, which means no such
            // dictionary, becomes null rather than a wrapper.
            RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "attribute_dictionary", name, create);
            return value == RubyValue.Nil ? null : new AttributeDictionary(value);
        }

        #endregion

        #region Public Properties

        public IAttributeDictionaries AttributeDictionaries
        {
            get
            {
                RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "attribute_dictionaries");
                return value == RubyValue.Nil ? null : new AttributeDictionaries(value);
            }
        }

        public Tuple<dvec3, dvec3> Bounds
        {
            get
            {
                // The bounding box comes back from Ruby as one object, and its min and max corners
                // are then queried separately. Item1 of the tuple is min and Item2 is max.
                RubyValue bounds = RubyApi.rb_funcallv(RubyApi.Do, Value, "bounds");

                RubyValue min = RubyApi.rb_funcallv(RubyApi.Do, bounds, "min");
                RubyValue max = RubyApi.rb_funcallv(RubyApi.Do, bounds, "max");

                dvec3 minVec = Point3D.ToDvec(min);
                dvec3 maxVec = Point3D.ToDvec(max);

                return new Tuple<dvec3, dvec3>(minVec, maxVec);
            }
        }

        /// <summary>
        /// Every read makes a fresh Ruby call and a new wrapper, so comparing two reads by
        /// reference is never equal.
        /// </summary>
        public IEntities Entities => new Entities(RubyApi.rb_funcallv(RubyApi.Do, Value, "entities"));

        public ILayers Layers => new Layers(RubyApi.rb_funcallv(RubyApi.Do, Value, "layers"));

        public IPages Pages => new Pages(RubyApi.rb_funcallv(RubyApi.Do, Value, "pages"));

        public dmat4 EditTransform
        {
            get { return Transformation.ToMat(RubyApi.rb_funcallv(RubyApi.Do, Value, "edit_transform")); }
        }

        public ISelection Selection => new Selection(RubyApi.rb_funcallv(RubyApi.Do, Value, "selection"));

        /// <summary>
        /// Relies on RubyValue's implicit conversion to string.
        /// </summary>
        public string Title => RubyApi.rb_funcallv(RubyApi.Do, Value, "title");

        public string Path => RubyApi.rb_funcallv(RubyApi.Do, Value, "path");

        public IEntity[] ActivePath
        {
            get
            {
                RubyValue ruby = RubyApi.rb_funcallv(RubyApi.Do, Value, "active_path");
                // Nil means no nested editing context is open. It maps to an empty array, so
                // callers never get null.
                if (ruby == RubyValue.Nil)
                {
                    return new IEntity[0];
                }
                else
                {
                    // Each element is converted through Entity.Create, so the concrete wrapper
                    // type depends on the Ruby entity.
                    return Array.ConvertAll<RubyValue, IEntity>((RubyValue[])ruby, Entity.Create);
                }
            }
        }

        public IMaterials Materials => new Materials(RubyApi.rb_funcallv(RubyApi.Do, Value, "materials"));

        /// <summary>
        /// The Ruby boolean reaches C# through RubyValue's implicit bool conversion.
        /// </summary>
        public bool IsGeoreferenced => RubyApi.rb_funcallv(RubyApi.Do, Value, "georeferenced?");

        public IShadowInfo ShadowInfo => new ShadowInfo(RubyApi.rb_funcallv(RubyApi.Do, Value, "shadow_info"));

        public IRenderingOptions RenderingOptions => new RenderingOptions(RubyApi.rb_funcallv(RubyApi.Do, Value, "rendering_options"));

        public IOptionsManager Options => new OptionsManager(RubyApi.rb_funcallv(RubyApi.Do, Value, "options"));

        public bool IsValid => RubyApi.rb_funcallv(RubyApi.Do, Value, "valid?");

        #endregion

        #region Observers

        public void AddObserver(IModelObserver observer)
        {
            RubyValue subValue = ModelObserver.GetRubyValue(observer);
            RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", subValue);
        }

        public void RemoveObserver(IModelObserver observer)
        {
            RubyValue subValue = ModelObserver.GetRubyValue(observer);
            RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", subValue);
        }

        /// <summary>
        /// Definitions observers are attached to the definitions collection, not to the model,
        /// which is fetched anew for each call.
        /// </summary>
        public void AddObserver(IDefinitionsObserver observer)
        {
            RubyValue subValue = DefinitionsObserver.GetRubyValue(observer);
            RubyValue definitions = RubyApi.rb_funcallv(RubyApi.Do, Value, "definitions");
            RubyApi.rb_funcallv(RubyApi.Do, definitions, "add_observer", subValue);
        }

        public void RemoveObserver(IDefinitionsObserver observer)
        {
            RubyValue subValue = DefinitionsObserver.GetRubyValue(observer);
            RubyValue definitions = RubyApi.rb_funcallv(RubyApi.Do, Value, "definitions");
            RubyApi.rb_funcallv(RubyApi.Do, definitions, "remove_observer", subValue);
        }

        public void AddObserver(IToolsObserver observer)
        {
            // Tools observers are attached to the tools object rather than to the model itself.
            RubyValue subValue = ToolsObserver.GetRubyValue(observer);
            RubyValue tools = RubyApi.rb_funcallv(RubyApi.Do, Value, "tools");
            RubyApi.rb_funcallv(RubyApi.Do, tools, "add_observer", subValue);
        }

        public void RemoveObserver(IToolsObserver observer)
        {
            RubyValue subValue = ToolsObserver.GetRubyValue(observer);
            RubyValue tools = RubyApi.rb_funcallv(RubyApi.Do, Value, "tools");
            RubyApi.rb_funcallv(RubyApi.Do, tools, "remove_observer", subValue);
        }

        #endregion

        #region Tools

        public void SelectTool(ITool tool)
        {
            RubyValue subValue = Tool.GetRubyValue(tool);
            RubyApi.rb_funcallv(RubyApi.Do, Value, "select_tool", subValue);
        }

        public bool PushTool(ITool tool)
        {
            RubyValue subValue = Tool.GetRubyValue(tool);
            RubyValue tools = RubyApi.rb_funcallv(RubyApi.Do, Value, "tools");
            // The Ruby result of push_tool is returned through the implicit bool conversion.
            return RubyApi.rb_funcallv(RubyApi.Do, tools, "push_tool", subValue);
        }

        public void PopTool()
        {
            RubyValue tools = RubyApi.rb_funcallv(RubyApi.Do, Value, "tools");
            RubyApi.rb_funcallv(RubyApi.Do, tools, "pop_tool");
        }

        public int GetActiveToolId()
        {
            RubyValue tools = RubyApi.rb_funcallv(RubyApi.Do, Value, "tools");
            RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, tools, "active_tool_id");
            // A nil reply maps to -1 as a sentinel, so callers must check for -1 before treating
            // the value as a tool id.
            if (value == RubyValue.Nil)
            {
                return -1;
            }

            return (int)value;
        }

        #endregion

        #region Definitions

        public IComponentDefinition[] Definitions()
        {
            RubyValue defValue = RubyApi.rb_funcallv(RubyApi.Do, Value, "definitions");
            // The definitions collection is converted to a plain Ruby array with to_a. Each
            // element is then wrapped directly as a ComponentDefinition, not through
            // Entity.Create.
            RubyValue defRubyArray = RubyApi.rb_funcallv(RubyApi.Do, defValue, "to_a");
            return Array.ConvertAll<RubyValue, IComponentDefinition>((RubyValue[])defRubyArray, value => new ComponentDefinition(value));
        }

        public IComponentDefinition GetDefinitionOfEntity(IEntity entity)
        {
            var value = ((IRubyInstance)entity).Value;

            RubyValue definitions = RubyApi.rb_funcallv(RubyApi.Do, Value, "definitions");
            var defValue = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, definitions, "to_a");

            // Linear search: for each definition its instances array is fetched and checked for
            // the entity's Ruby value. The cost grows with definitions times instances. The first
            // matching definition wins, and null is returned if none matches.
            foreach (var d in defValue)
            {
                var instances = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, d, IdInstances);

                if (instances.Contains(value))
                {
                    return new ComponentDefinition(d);
                }
            }

            return null;
        }

        #endregion

        #region Instances

        public dvec4? ActiveSectionPlane()
        {
            RubyValue entities = RubyApi.rb_funcallv(RubyApi.Do, Value, "entities");
            RubyValue sectionPlane = RubyApi.rb_funcallv(RubyApi.Do, entities, "active_section_plane");

            // No active section plane gives null.
            if (sectionPlane == RubyValue.Nil)
            {
                return null;
            }

            var values = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, sectionPlane, "get_plane");

            // A reply without exactly four values also gives null instead of an exception.
            if (values.Length != 4)
            {
                return null;
            }

            var doubleValues = Array.ConvertAll(values, x => (double)x);

            // The four plane values go into x, y, z and w in the order Ruby returns them.
            return new dvec4(doubleValues[0], doubleValues[1], doubleValues[2], doubleValues[3]);
        }

        /// <summary>
        /// The render data is a hash keyed by plugin. Each value is a hash from definition to an
        /// array of instance hashes. Results from all plugins are merged per definition. For
        /// example, if plugin A lists 2 transforms for D and plugin B lists 3, D maps to 5, with
        /// A's first.
        /// </summary>
        public Dictionary<IComponentDefinition, dmat4[]> GetSkatteredInstances()
        {
            var instances = new Dictionary<IComponentDefinition, dmat4[]>();

            var data = GetRenderInstances();
            if (data != RubyValue.Nil)
            {
                // Each callback returns 0, which is ST_CONTINUE in Ruby's hash iteration, so every
                // pair is visited.
                RubyApi.Do.rb_hash_foreach(data, (plugin, definitions, d) =>
                {
                    RubyApi.Do.rb_hash_foreach(definitions, (definition, inst, _) =>
                    {
                        dmat4[] newInstances = ParseTransformations(inst);
                        var componentDefinition = new ComponentDefinition(definition);

                        // Merging depends on the dictionary's key equality for two separately
                        // created ComponentDefinition wrappers of the same Ruby definition.
                        if (instances.TryGetValue(componentDefinition, out var old))
                        {
                            newInstances = old.Concat(newInstances).ToArray();
                        }

                        instances[componentDefinition] = newInstances;
                        return 0;
                    }, RubyValue.Nil);
                    return 0;
                }, RubyValue.Nil);
            }

            return instances;
        }

        /// <summary>
        /// Same data as the overload above, but only one definition is looked up in each plugin
        /// hash. Transforms are appended in plugin iteration order, and an empty array results when
        /// none exist.
        /// </summary>
        public dmat4[] GetSkatteredInstances(IComponentDefinition definition)
        {
            var instances = new List<dmat4>();

            var data = GetRenderInstances();
            if (data != RubyValue.Nil)
            {
                RubyApi.Do.rb_hash_foreach(data, (plugin, definitions, d) =>
                {
                    // A plugin hash without this definition returns nil and is skipped.
                    RubyValue defValue = RubyApi.Do.rb_hash_aref(definitions, ((IRubyInstance)definition).Value);
                    if (defValue != RubyValue.Nil)
                    {
                        var ts = ParseTransformations(defValue);
                        instances.AddRange(ts);
                    }
                    return 0;
                }, RubyValue.Nil);
            }

            return instances.ToArray();
        }

        #endregion

        #region Creation & Modification

        public IComponentDefinition CreateDefinition(string name)
        {
            var definitions = RubyApi.rb_funcallv(RubyApi.Do, Value, "definitions");
            var value = RubyApi.rb_funcallv(RubyApi.Do, definitions, "add", name);
            // The new definition is built through Entity.Create and cast. A null result throws,
            // and a result of another type fails at the cast.
            var definition = (ComponentDefinition)Entity.Create(value);

            if (definition == null)
            {
                throw new Exception("ComponentDefinition could not be created");
            }

            return definition;
        }

        public IComponentInstance CreateInstance(IComponentDefinition definition, dmat4 transformation)
        {
            // The instance goes into the currently active entities, the open editing context,
            // rather than the collection returned by the Entities property.
            RubyValue entities = RubyApi.rb_funcallv(RubyApi.Do, Value, "active_entities");

            RubyValue transformValue = Transformation.ToRuby(transformation);

            return new ComponentInstance(RubyApi.rb_funcallv(RubyApi.Do, entities, "add_instance", ((IRubyInstance)definition).Value, transformValue));
        }

        public void PlaceComponent(IComponentDefinition definition, bool repeat)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "place_component", ((IRubyInstance)definition).Value, repeat);
        }

        public bool StartOperation(string name, bool transparent)
        {
            // Only the name and the transparent flag come from the caller. The second argument,
            // disable_ui, is always true, and next_transparent is always false. The operation must
            // later be ended with CommitOperation or AbortOperation.
            return RubyApi.rb_funcallv(RubyApi.Do, Value, "start_operation", name, true, false, transparent);
        }

        public bool AbortOperation()
        {
            return RubyApi.rb_funcallv(RubyApi.Do, Value, "abort_operation");
        }

        public bool CommitOperation()
        {
            return RubyApi.rb_funcallv(RubyApi.Do, Value, "commit_operation");
        }

        #region Editing

        public bool CloseActive()
        {
            return RubyApi.rb_funcallv(RubyApi.Do, Value, "close_active");
        }

        public IEntity[] FindEntityById(params EntityId[] entityIds)
        {
            // The ids are packed into one Ruby array so that a single find_entity_by_id call
            // resolves them all. Each returned element is then converted with Entity.Create.
            RubyValue[] idValues = Array.ConvertAll(entityIds, id => (RubyValue)id.Value);

            RubyValue intArray = RubyApi.Do.rb_ary_new_from_values(idValues.Length, idValues);

            return Array.ConvertAll<RubyValue, IEntity>((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "find_entity_by_id", intArray), Entity.Create);
        }

        public dvec3? RayTest(dvec3 point, dvec3 direction)
        {
            // SketchUp's raytest takes the ray as a two-element array of a point and a direction
            // vector.
            RubyValue points = RubyApi.Do.rb_ary_new_from_values(2,
                Point3D.ToRuby(point), Vector3D.ToRuby(direction));

            RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "raytest", points, true);

            if (value == RubyValue.Nil)
            {
                return null;
            }

            // A hit returns an array whose first element is the hit point. The rest of the array
            // is not used here.
            return Point3D.ToDvec(((RubyValue[])value)[0]);
        }
        #endregion

        #endregion

        #region Helpers

        public IView ActiveView => new View(RubyApi.rb_funcallv(RubyApi.Do, Value, "active_view"));

        #endregion

        /// <summary>
        /// Each element of the instances array must be a Ruby hash. Its transformation is read with
        /// a symbol key, since the RubyId is converted to a RubyValue, and then turned into a
        /// dmat4.
        /// </summary>
        dmat4[] ParseTransformations(RubyValue instances)
        {
            return Array.ConvertAll((RubyValue[])instances, hash =>
            {
                RubyValue transform = RubyApi.Do.rb_hash_aref(hash, (RubyValue)(RubyId)"transformation");
                return Transformation.ToMat(transform);
            });
        }

        private RubyValue GetRenderInstances()
        {
            // The Common module is optional. If it is not defined, or it lacks render_instances,
            // nil is returned, and both render-instance queries yield empty results.
            if (RubyApi.rb_funcallv(RubyApi.Do, RubyApi.Object, "const_defined?", "Common"))
            {
                var common = RubyApi.Do.rb_const_get(RubyApi.Object, "Common");
                if (RubyApi.rb_funcallv(RubyApi.Do, common, "respond_to?", "render_instances"))
                {
                    var data = RubyApi.rb_funcallv(RubyApi.Do, common, "render_instances");
                    // The global render data is indexed by this model's id, so each open model
                    // reads only its own entry.
                    return RubyApi.Do.rb_hash_aref(data, GetModelId());
                }
            }

            return RubyValue.Nil;
        }

        RubyValue GetModelId()
        {
            // The entityID of the model's definitions collection serves as the model's key in the
            // render data.
            RubyValue definitions = RubyApi.rb_funcallv(RubyApi.Do, Value, "definitions");
            return RubyApi.rb_funcallv(RubyApi.Do, definitions, "entityID");
        }

        /// <summary>
        /// Factory mapping Ruby nil to null, so callers can test for a missing model without a
        /// wrapper.
        /// </summary>
        public static IModel Create(RubyValue value)
        {
            if (value == RubyValue.Nil)
            {
                return null;
            }
            else
            {
                return new Model(value);
            }
        }

        /// <summary>
        /// Explicit implementation with an empty body, so disposing the model releases nothing on
        /// either side.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
