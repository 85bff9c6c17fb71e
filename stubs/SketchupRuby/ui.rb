# Stands in for SketchUp's Ruby API (host program, not rebuilt): the UI module (toolbars, commands, menus,
# timers), only the members that Eltador.Sketchup.SketchupApi.RubyImpl calls. execute and validation_state
# do the host's part: a click on a command and the host asking whether it is enabled.
module UI
  MF_ENABLED = 0
  MF_GRAYED = 1
  MF_CHECKED = 8

  class Command
    attr_accessor :menu_text, :status_bar_text, :tooltip, :small_icon, :large_icon

    def initialize(menu_text, &block)
      @menu_text = menu_text
      @block = block
    end

    def set_validation_proc(&block)
      @validation = block
      self
    end

    def execute = @block.call
    def validation_state = @validation ? @validation.call : MF_ENABLED
  end

  class Toolbar
    attr_reader :name, :items

    def initialize(name)
      @name = name
      @items = []
      @visible = false
    end

    def add_item(command) = @items << command
    def add_separator = @items << nil
    def show = @visible = true
    def hide = @visible = false
    def restore = @visible = true
    def visible? = @visible
  end

  class Menu
    attr_reader :title, :items

    def initialize(title)
      @title = title
      @items = []
    end

    def add_item(command) = (@items << command; @items.size)
    def add_separator = @items << nil
    def add_submenu(title) = Menu.new(title).tap { |menu| @items << menu }
  end

  @menus = {}
  @context_menu_handlers = []
  @timers = {}

  def self.menu(name = "Extensions") = @menus[name] ||= Menu.new(name)
  def self.add_context_menu_handler(&block) = @context_menu_handlers << block

  # The host's part on a right click: each handler fills a new context menu.
  def self.context_menu = Menu.new("Context").tap { |menu| @context_menu_handlers.each { |handler| handler.call(menu) } }

  def self.start_timer(seconds, repeat = false, &block)
    id = @timers.size + 1
    @timers[id] = [seconds, repeat, block]
    id
  end

  def self.stop_timer(id) = @timers.delete(id)

  # The host's part: the time of every running timer has come once.
  def self.fire_timers = @timers.keys.each { |id| seconds, repeat, block = @timers[id]; block.call; @timers.delete(id) unless repeat }
end
