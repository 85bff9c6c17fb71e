# Stands in for SketchUp's Ruby API (host program, not rebuilt): the Sketchup module with Model, Entities,
# entities (Face, Edge, ComponentDefinition/Instance, Material, Page, Layer, AttributeDictionary...),
# Materials, Pages, View (its drawing, projection, pick ray and pick helper), InputPoint, Camera, Color, Length,
# the Model's raytest and the observer base classes; only the members that
# Eltador.Sketchup.SketchupApi.RubyImpl calls, plus add_face to build a model and Selection#add for the user's
# click. Plain Ruby objects keeping their state; observers are told of what changes.
require_relative "geom"
require_relative "ui"

module Sketchup
  %w[AppObserver EntitiesObserver EntityObserver MaterialsObserver ModelObserver PagesObserver DefinitionsObserver
     LayersObserver SelectionObserver ShadowInfoObserver ToolsObserver ViewObserver RenderingOptionsObserver].each do |name|
    const_set(name, Class.new)
  end

  # Observers registered on a collection or entity; notify calls those that answer the event.
  module Observable
    def observers = @observers ||= []
    def add_observer(observer) = (observers << observer unless observers.include?(observer); true)
    def remove_observer(observer) = !observers.delete(observer).nil?
    def notify(event, *args) = observers.each { |o| o.public_send(event, self, *args) if o.respond_to?(event) }
  end

  class Color
    attr_reader :red, :green, :blue, :alpha

    def initialize(red, green, blue, alpha = 255)
      @red, @green, @blue, @alpha = red, green, blue, alpha
    end
  end

  class Camera
    attr_reader :eye, :up
    attr_accessor :fov, :height
    attr_writer :perspective

    def initialize(eye = [0, 0, 1], target = [0, 0, 0], up = [0, 1, 0])
      set(eye, target.zip(eye.to_a).map { |t, e| t - e }, up)
      @perspective = true
      @fov = 30.0
      @height = 1.0
    end

    def set(eye, direction, up)
      @eye, @direction, @up = Geom::Point3d.new(*eye.to_a), Geom::Vector3d.new(*direction.to_a), Geom::Vector3d.new(*up.to_a)
    end

    def direction = @direction
    def perspective? = @perspective
    def aspect_ratio = 0.0
    def fov_is_height? = true
    def is_2d? = false
  end

  class Entity
    include Observable
    @@next_id = 0

    attr_reader :model, :parent

    def initialize(model, parent)
      @model, @parent = model, parent
      @entity_id = (@@next_id += 1)
      @deleted = false
    end

    def entityID = @entity_id
    def deleted? = @deleted
    def valid? = !@deleted
    def attribute_dictionaries = @dictionaries

    def attribute_dictionary(name, create = false)
      return @dictionaries && @dictionaries[name] unless create
      @dictionaries ||= AttributeDictionaries.new(model, self)
      @dictionaries[name] || @dictionaries.add(name)
    end

    def erase!
      @deleted = true
      notify(:onEraseEntity)
    end

    # Tells the entity's observers that it changed.
    def changed = notify(:onChangeEntity)
  end

  class AttributeDictionary < Entity
    attr_reader :name

    def initialize(model, parent, name)
      super(model, parent)
      @name = name
      @values = {}
    end

    def [](key) = @values[key]
    # Its observers hear of every value set or deleted.
    def []=(key, value)
      @values[key] = value
      changed
      value
    end
    def keys = @values.keys
    def delete_key(key) = @values.delete(key).tap { changed }
    def to_a = @values.to_a
  end

  class AttributeDictionaries < Entity
    include Enumerable

    def initialize(model, parent)
      super
      @dictionaries = {}
    end

    def add(name) = @dictionaries[name] = AttributeDictionary.new(model, parent, name)
    def [](name) = @dictionaries[name]
    def each(&block) = @dictionaries.values.each(&block)
  end

  class Layer < Entity
    attr_reader :name

    def initialize(model, name)
      super(model, model)
      @name = name
    end

    def visible? = true
    def folder = nil

    # Layer zero, the model's first layer, sorts as equal to nil.
    def <=>(other) = equal?(model.layers.first) ? 0 : -1
  end

  class Layers < Entity
    include Enumerable

    def initialize(model)
      super(model, model)
      @layers = [Layer.new(model, "Layer0")]
    end

    def length = @layers.size
    def at(index) = @layers[index]
    def each(&block) = @layers.each(&block)
  end

  # Options read by name, e.g. shadow_info["Latitude"]; observers hear of each option set.
  class OptionsProvider < Entity
    def initialize(model, values)
      super(model, model)
      @values = values
    end

    def [](key) = @values[key]

    def []=(key, value)
      @values[key] = value
      changed_option(key)
    end

    def changed_option(key) = nil
  end

  class ShadowInfo < OptionsProvider
    CHANGE_TYPES = { "ShadowTime_time_t" => 0, "Latitude" => 2, "Longitude" => 3, "NorthAngle" => 4, "DisplayShadows" => 7 }.freeze

    def changed_option(key) = notify(:onShadowInfoChanged, CHANGE_TYPES.fetch(key, 10))
  end

  class RenderingOptions < OptionsProvider
    def changed_option(key) = notify(:onRenderingOptionsChanged, 0)
  end

  # The model's tools: the stack of active tools; its observers hear of the active tool changing.
  class Tools < Entity
    def initialize(model)
      super(model, model)
      @tools = []
    end

    def active_tool_id = @tools.empty? ? 0 : 50000 + @tools.size
    def active_tool_name = @tools.empty? ? "SelectionTool" : @tools.last.class.name

    def push_tool(tool)
      @tools << tool
      tool.activate if tool.respond_to?(:activate)
      notify(:onActiveToolChanged, active_tool_name, active_tool_id)
      true
    end

    def pop_tool
      tool = @tools.pop
      tool.deactivate(model.active_view) if tool.respond_to?(:deactivate)
      notify(:onActiveToolChanged, active_tool_name, active_tool_id)
      tool
    end

    def select_tool(tool)
      pop_tool until @tools.empty?
      tool ? push_tool(tool) : notify(:onActiveToolChanged, active_tool_name, active_tool_id)
    end
  end

  class Texture < Entity
    attr_reader :filename

    def initialize(model, parent, filename)
      super(model, parent)
      @filename = filename
    end
  end

  class Material < Entity
    attr_reader :name, :color
    attr_accessor :alpha, :texture

    def initialize(model, name)
      super(model, model)
      @name = name
      @alpha = 1.0
      @color = Color.new(255, 255, 255)
    end

    def display_name = @name
    def materialType = @texture ? 1 : 0
    def use_alpha? = @alpha < 1.0

    def color=(color)
      @color = color.is_a?(Color) ? color : Color.new(*color)
      model.materials.notify(:onMaterialChange, self)
    end
  end

  class Drawingelement < Entity
    attr_accessor :material, :layer

    def initialize(model, parent)
      super
      @layer = model.layers.first
    end

    def visible? = true
  end

  class Face < Drawingelement
    attr_reader :vertices
    attr_accessor :back_material

    def initialize(model, parent, points)
      super(model, parent)
      @vertices = points.map { |p| Geom::Point3d.new(*p.to_a) }
    end

    # The edges around the face, each between two of its vertices.
    def edges = @vertices.zip(@vertices.rotate).map { |a, b| Edge.new(model, parent, a, b) }

    # The face as a fan of triangles.
    def mesh(flags = 0)
      Geom::PolygonMesh.new.tap do |mesh|
        @vertices.each { |v| mesh.set_normal(mesh.add_point(v), normal) }
        (1...@vertices.size - 1).each { |i| mesh.add_polygon(1, i + 1, i + 2) }
      end
    end

    def normal
      a, b, c = @vertices.first(3).map(&:to_a)
      u = b.zip(a).map { |x, y| x - y }
      v = c.zip(a).map { |x, y| x - y }
      n = [u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0]]
      length = Math.sqrt(n.sum { |x| x * x })
      Geom::Vector3d.new(*n.map { |x| x / length })
    end
  end

  class Edge < Drawingelement
    attr_reader :ends

    def initialize(model, parent, start, finish)
      super(model, parent)
      @ends = [start.to_a, finish.to_a]
    end

    # The faces beside it that hold both of its ends.
    def faces = parent.entities.to_a.grep(Face).select { |f| (@ends - f.vertices.map(&:to_a)).empty? }
  end

  class Group < Drawingelement
  end

  class Image < Drawingelement
  end

  class Behavior < Entity
    attr_writer :always_face_camera, :no_scale_mask

    def always_face_camera? = @always_face_camera || false
    def shadows_face_sun? = false
    def no_scale_mask? = @no_scale_mask || 0
  end

  class ComponentDefinition < Drawingelement
    attr_accessor :name
    attr_reader :entities, :behavior

    def initialize(model, name)
      super(model, model)
      @name = name
      @entities = Entities.new(model, self)
      @behavior = Behavior.new(model, self)
    end

    def path = false
    def instances = model.all_instances.select { |i| i.definition.equal?(self) }
    def bounds = points.each_with_object(Geom::BoundingBox.new) { |p, box| box.add(p) }

    # Writes the definition as a .skp file of the SketchUpAPI stand-in's plain-text format (its vertices); a path on
    # Wine's drive Z: (where the renderer side's file dialog names it) is the machine's path from its root.
    def save_as(path)
      File.write(path.sub(/\A[zZ]:(?=\\)/, "").tr("\\", "/"), (["skp-standin 1"] + points.map { |p| "v #{p.join(' ')}" }).join("\n") + "\n")
      true
    rescue SystemCallError
      false
    end

    # The corners of its faces and the ends of its edges.
    private def points = entities.to_a.flat_map { |e| e.is_a?(Face) ? e.vertices.map(&:to_a) : e.is_a?(Edge) ? e.ends : [] }
  end

  class ComponentInstance < Drawingelement
    attr_reader :definition
    attr_accessor :transformation

    def initialize(model, parent, definition, transformation)
      super(model, parent)
      @definition, @transformation = definition, transformation
    end
  end

  class Entities
    include Observable
    attr_reader :model, :parent

    def initialize(model, parent)
      @model, @parent = model, parent
      @entities = []
    end

    def to_a = @entities.dup
    def length = @entities.size
    def active_section_plane = nil

    def add_face(*points) = add(Face.new(model, parent, points))
    def add_line(start, finish) = add(Edge.new(model, parent, start, finish))
    def add_instance(definition, transformation) = add(ComponentInstance.new(model, parent, definition, transformation))

    # A face for every polygon of the mesh.
    def add_faces_from_mesh(mesh) = mesh.polygons.each { |polygon| add_face(*polygon.map { |i| mesh.points[i.abs - 1] }) }
    def clear! = erase_entities(@entities)

    def erase_entities(*entities)
      entities.flatten.each { |e| @entities.delete(e); e.erase!; notify(:onElementRemoved, e.entityID) }
    end

    private

    def add(entity)
      @entities << entity
      notify(:onElementAdded, entity)
      entity
    end
  end

  class Materials < Entity
    include Enumerable
    attr_accessor :current

    def initialize(model)
      super(model, model)
      @materials = []
    end

    def add(name)
      material = Material.new(model, name)
      @materials << material
      notify(:onMaterialAdd, material)
      material
    end

    def length = @materials.size
    def at(index) = @materials[index]
    def each(&block) = @materials.each(&block)
  end

  class DefinitionList < Entity
    include Enumerable

    def initialize(model)
      super(model, model)
      @definitions = []
    end

    def add(name)
      definition = ComponentDefinition.new(model, name)
      @definitions << definition
      notify(:onComponentAdded, definition)
      definition
    end

    def to_a = @definitions.dup
    def each(&block) = @definitions.each(&block)
  end

  class Page < Entity
    attr_accessor :name, :transition_time
    attr_reader :camera

    def initialize(model, name, camera)
      super(model, model)
      @name = name
      @camera = camera
      @transition_time = 0.0
    end

    def use_camera? = true
    # A scene of the stand-in keeps only its camera; hidden entities, layers, shadows and section planes
    # follow the model.
    def use_hidden? = false
    def use_hidden_geometry? = false
    def use_hidden_objects? = false
    def use_hidden_layers? = false
    def use_shadow_info? = false
    def use_section_planes? = false
    def hidden_entities = []
    def layers = []
    def layer_folders = []
    def shadow_info = model.shadow_info
  end

  class Pages < Entity
    attr_reader :selected_page

    def initialize(model)
      super(model, model)
      @pages = []
    end

    # A new page takes a copy of the active view's camera and becomes the selected page.
    def add(name = "Scene #{@pages.size + 1}")
      view = model.active_view.camera
      page = Page.new(model, name, Camera.new(view.eye.to_a, view.eye.to_a.zip(view.direction.to_a).map(&:sum), view.up.to_a))
      @pages << page
      @selected_page = page
      notify(:onElementAdded, page)
      page
    end

    # A page switch is instant: the frame-change observers hear of its one and last frame.
    def selected_page=(page)
      from, @selected_page = @selected_page, page
      notify(:onContentsModified)
      Pages.frame_change_observers.each_value { |o| o.frameChange(from, page, 1.0) }
    end

    def self.frame_change_observers = @frame_change_observers ||= {}

    def self.add_frame_change_observer(observer)
      @next_frame_change_id = (@next_frame_change_id || 0) + 1
      frame_change_observers[@next_frame_change_id] = observer
      @next_frame_change_id
    end

    def self.remove_frame_change_observer(id) = !frame_change_observers.delete(id).nil?

    def erase(page)
      return false unless @pages.delete(page)
      notify(:onElementRemoved, page)
      true
    end
    def to_a = @pages.dup
  end

  # The model's selection; its observers hear of each entity added or toggled.
  class Selection
    include Observable

    def initialize
      @entities = []
    end

    def to_a = @entities.dup

    def add(*entities)
      entities.flatten.each { |e| (@entities << e; notify(:onSelectionAdded, e)) unless @entities.include?(e) }
      @entities.size
    end

    def toggle(*entities)
      entities.flatten.each { |e| @entities.include?(e) ? @entities.delete(e) : @entities << e }
      notify(:onSelectionBulkChange)
      @entities.size
    end
  end

  class View
    include Observable
    attr_reader :camera
    attr_accessor :tooltip, :drawing_color, :line_stipple, :line_width

    def initialize(model)
      @model = model
      @camera = Camera.new
    end

    # Picks what lies under a pixel.
    def pick_helper = PickHelper.new(@model, self)

    # What tools drew on the view: [kind, points] each.
    def drawn = @drawn ||= []
    def draw(mode, *points) = drawn << [mode, points.flatten]
    def draw2d(mode, *points) = drawn << [:screen, points.flatten]
    def draw_lines(*points) = drawn << [:lines, points.flatten]
    def draw_points(points, size = 6, style = 3, color = nil) = drawn << [:points, [points].flatten]
    def set_color_from_line(point1, point2) = nil

    # A perspective projection from the camera: the pixel of a point, and the ray through a pixel.
    def screen_coords(point)
      direction, right, up, focal = frame
      v = point.to_a.zip(camera.eye.to_a).map { |p, e| p - e }
      depth = Geom.dot(v, direction)
      Geom::Point3d.new(vpwidth / 2.0 + focal * Geom.dot(v, right) / depth, vpheight / 2.0 - focal * Geom.dot(v, up) / depth, 0)
    end

    def pickray(x, y)
      direction, right, up, focal = frame
      ray = (0..2).map { |i| direction[i] * focal + right[i] * (x - vpwidth / 2.0) - up[i] * (y - vpheight / 2.0) }
      [camera.eye, Geom::Vector3d.new(*Geom.unit(ray))]
    end

    # The camera's direction, right and up vectors and its focal length in pixels.
    private def frame
      direction = Geom.unit(camera.direction.to_a)
      right = Geom.unit(Geom.cross(direction, camera.up.to_a))
      [direction, right, Geom.cross(right, direction), vpheight / 2.0 / Math.tan(camera.fov * Math::PI / 360)]
    end

    def camera=(camera)
      @camera = camera
      notify(:onViewChanged)
    end

    def invalidate = notify(:onViewChanged)
    def vpwidth = 1280
    def vpheight = 720
  end

  # Picks under a pixel the first face that the view's pick ray meets; the best pick is the entity of the model's
  # entities that holds it, the face itself or the component instance around it.
  class PickHelper
    def initialize(model, view)
      @model, @view = model, view
    end

    def do_pick(x, y)
      hit = @model.raytest(@view.pickray(x, y))
      @best_picked = hit && hit[1].first
      hit ? 1 : 0
    end

    attr_reader :best_picked
  end

  # A point picked in the view with the mouse: where the pick ray meets the ground plane (z = 0).
  class InputPoint
    attr_reader :tooltip

    def initialize(point = nil)
      @position = point && Geom::Point3d.new(*point.to_a)
      @tooltip = ""
    end

    def pick(view, x, y, inference = nil)
      eye, ray = view.pickray(x, y).map(&:to_a)
      return false if ray[2].abs < 1e-9 || -eye[2] / ray[2] < 0
      @position = Geom::Point3d.new(*eye.zip(ray).map { |e, r| e - eye[2] / ray[2] * r })
      true
    end

    def position = @position || Geom::Point3d.new
    def valid? = !@position.nil?
    def display? = valid?
    def clear = @position = nil
    def draw(view) = view.draw_points(position)
  end

  class Model
    include Observable
    attr_reader :entities, :materials, :pages, :definitions, :layers, :active_view, :path

    def initialize(path = "")
      @path = path
      @layers = Layers.new(self)
      @entities = Entities.new(self, self)
      @materials = Materials.new(self)
      @pages = Pages.new(self)
      @definitions = DefinitionList.new(self)
      @active_view = View.new(self)
      @model_entity = Entity.new(self, nil)
    end

    def selection = @selection ||= Selection.new
    def tools = @tools ||= Tools.new(self)
    def select_tool(tool) = tools.select_tool(tool)
    def shadow_info = @shadow_info ||= ShadowInfo.new(self, "Latitude" => 48.2, "Longitude" => 16.4, "NorthAngle" => 0.0,
      "SunDirection" => Geom::Vector3d.new(0.3, -0.5, 0.8), "ShadowTime_time_t" => 1_700_000_000, "TZOffset" => 1.0, "DisplayShadows" => false)
    def rendering_options = @rendering_options ||= RenderingOptions.new(self, "DisplaySectionCuts" => true)
    def options = @options ||= { "PageOptions" => OptionsProvider.new(self, "ShowTransition" => false) }

    # One undoable operation: model observers hear of its start and of its commit or abort.
    def start_operation(name, disable_ui = false, next_transparent = false, transparent = false)
      @operation = name
      notify(:onTransactionStart)
      true
    end

    def commit_operation = end_operation(:onTransactionCommit)
    def abort_operation = end_operation(:onTransactionAbort)

    def title = File.basename(@path, ".skp")
    # No group or component is open for editing in the stand-in.
    def edit_transform = Geom::Transformation.new
    def active_entities = @entities
    def valid? = true
    def attribute_dictionary(name, create = false) = @model_entity.attribute_dictionary(name, create)
    def attribute_dictionaries = @model_entity.attribute_dictionaries

    # The entities of these ids (nil where none has it): the model's entities, its definitions and theirs.
    def find_entity_by_id(ids)
      all = @entities.to_a + @definitions.to_a + @definitions.flat_map { |d| d.entities.to_a }
      ids.map { |id| all.find { |e| e.entityID == id } }
    end

    # The nearest face that the ray [point, vector] meets, in the model or its component instances: [point,
    # path], the path being the instances down to the face and the face; nil when it meets none. Every entity
    # of the stand-in is visible, so the wysiwyg flag (skip hidden geometry) changes nothing.
    def raytest(ray, wysiwyg = true)
      origin, direction = ray.map(&:to_a)
      hits = faces_in(@entities, [], ->(p) { p }).filter_map { |path, corners| Geom.ray_hit(origin, direction, corners)&.then { |t| [t, path] } }
      t, path = hits.min_by(&:first)
      t && [Geom::Point3d.new(*origin.zip(direction).map { |o, d| o + t * d }), path]
    end

    # Each face under the entities, with the instances on the way to it and its corners in model space.
    private def faces_in(entities, path, to_model)
      entities.to_a.flat_map do |e|
        case e
        when Face then [[path + [e], e.vertices.map { |v| to_model.(v.to_a) }]]
        when ComponentInstance then faces_in(e.definition.entities, path + [e], ->(p) { to_model.(Geom.transform(e.transformation.to_a, p)) })
        else []
        end
      end
    end

    private def end_operation(event)
      return false unless @operation
      @operation = nil
      notify(event)
      true
    end

    # Instances in the model's and the definitions' entities.
    def all_instances = ([@entities] + @definitions.map(&:entities)).flat_map(&:to_a).grep(ComponentInstance)
  end

  @active_model = Model.new
  @observers = []
  @status = {}

  def self.active_model = @active_model
  def self.version_number = 2300000000
  def self.version = "23.0.0"
  def self.app_name = "SketchUp stand-in"
  def self.add_observer(observer) = (@observers << observer; true)
  def self.set_status_text(text, position = 0) = @status[position] = text
end

# A length in inches, the model's unit, as the status bar shows it.
class Length
  def initialize(inches) = @inches = inches.to_f
  def to_s = "#{@inches.round(2)}\""
end
