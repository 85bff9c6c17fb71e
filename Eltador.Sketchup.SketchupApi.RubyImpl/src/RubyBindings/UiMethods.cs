/*
 * Wraps objects of a Ruby interpreter as the .NET UI interfaces IWidget, IToolbar and IWindow, and
 * adds a factory, an action dispatcher and a symbol lookup with a cache. Every Ruby constant and
 * method name comes from StringTable by index, and each static constructor looks up the same
 * constant, index 225, on RubyApi.Object. Managed callbacks are handed to Ruby through
 * rb_block_call, and exceptions thrown in them are either turned into Ruby exceptions or reported.
 * EmbeddedAssemblyLoader hooks the AppDomain resolve events and loads an assembly from a resource
 * of the executing assembly.
 */
namespace RubyBindings
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Text;

	internal class RubyControl : RubyObject, IWidget
	{
		/// <summary>
		/// Resolved once, in the static constructor, by looking up a constant by index inside the
		/// constant at index 225.
		/// </summary>
		private static readonly RubyValue s_CommandClass;

		static RubyControl()
		{
			RubyValue _module = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
			s_CommandClass = RubyApi.Interpreter.rb_const_get(_module, (RubyId)StringTable.GetString(230));
		}

		/// <summary>
		/// The base starts with RubyValue.Nil; Value is then replaced by the Ruby object that the
		/// first block call returns, and the second call runs on that object.
		/// </summary>
		public RubyControl(string _label)
			: base(RubyValue.Nil)
		{
				// Kept in readonly fields so each delegate given to Ruby stays reachable for as
				// long as this control is.
				rbEvent = new RubyApi.RubyBlockCallback(Ruby_Event);
				Value = RubyApi.Interpreter.rb_block_call(CommandClass, (RubyId)StringTable.GetString(245), 1, new RubyValue[]{(RubyValue)_label}, rbEvent, RubyValue.Nil);
				rbStateEvent = new RubyApi.RubyBlockCallback(Ruby_State_Event);
				RubyValue _rbState = RubyApi.Interpreter.rb_block_call(Value, (RubyId)StringTable.GetString(252), 0, null, rbStateEvent, RubyValue.Nil);
		}

		private static RubyValue CommandClass
		{
			get
			{
				return s_CommandClass;
			}
		}

		public event System.EventHandler Opened;
		public event System.EventHandler<SelectionEventArgs> Selected;

		public string Title
		{
			get
			{
				return (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1));
			}
			set
			{
				RubyValue _rbTitle = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(20), (RubyValue)value);
			}
		}
		public string Label
		{
			get
			{
				return (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(41));
			}
			set
			{
				RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(72), (RubyValue)value);
			}
		}
		public string Tooltip
		{
			get
			{
				return (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(105));
			}
			set
			{
				RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(120), (RubyValue)value);
			}
		}
		public string Text
		{
			get
			{
				return (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(137));
			}
			set
			{
				RubyValue _rbText = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(158), (RubyValue)value);
			}
		}
		public string Caption
		{
			get
			{
				return (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(181));
			}
			set
			{
				RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(202), (RubyValue)value);
			}
		}

		
		private readonly RubyApi.RubyBlockCallback rbEvent;
		private readonly RubyApi.RubyBlockCallback rbStateEvent;

		/// <summary>
		/// Raises Opened for the Ruby block. A handler exception is not allowed to cross into Ruby;
		/// RubyApi.RaiseException turns it into the returned value instead.
		/// </summary>
		private RubyValue Ruby_Event(RubyValue _self, RubyValue _argv, int _argc, RubyValue[] _args)
		{
			try
			{
				if(this.Opened != null)
					this.Opened.Invoke(this, EventArgs.Empty);
			}
			catch(Exception Ball)
			{
				return RubyApi.RaiseException(Ball);
			}
			
			return RubyValue.Nil;
		}

		/// <summary>
		/// IsEnabled starts as true, so if Selected has no handlers the result is 0. Handler
		/// exceptions are only reported, and any flags set before the throw still count.
		/// </summary>
		private RubyValue Ruby_State_Event(RubyValue _self, RubyValue _argv, int _argc, RubyValue[] _args)
		{
			SelectionEventArgs _eas = new SelectionEventArgs() { IsEnabled = true };

			try
			{
				this.Selected?.Invoke(this, _eas);
			}
			catch (Exception ex)
			{
				RubyApi.ReportException(ex);
			}

			// IsChecked wins over IsEnabled: checked gives 8 whatever IsEnabled is; not checked
			// with IsEnabled false gives 1.
			return (RubyValue)(_eas.IsChecked ? 8 : _eas.IsEnabled ? 0 : 1);
		}
	}
	internal class RubyToolbar : RubyObject, IToolbar
	{
		private static readonly RubyValue s_ToolbarClass;

		static RubyToolbar()
		{
			RubyValue _module = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
			s_ToolbarClass = RubyApi.Interpreter.rb_const_get(_module, (RubyId)StringTable.GetString(385));
		}

		/// <summary>
		/// The Ruby object is built by calling the method at index 245 on the toolbar class with
		/// the name, and it becomes Value.
		/// </summary>
		public RubyToolbar(string _name)
			: base(RubyValue.Nil)
		{
			RubyValue _rbBlock = RubyApi.CallMethod(RubyApi.Interpreter, ToolbarClass, (RubyId)StringTable.GetString(245), (RubyValue)_name);
			
			this.Value = _rbBlock;
		}

		private static RubyValue ToolbarClass
		{
			get
			{
				return s_ToolbarClass;
			}
		}

		/// <summary>
		/// _command must be an EntityHandle, or the cast throws before anything is added.
		/// </summary>
		public void Attach(IWidget _command)
		{
			RubyValue _rbAdd = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(291), ((EntityHandle)_command).Value);
			// A normal GCHandle that is never stored keeps the widget and its callback fields
			// reachable after the caller lets go of it.
			System.Runtime.InteropServices.GCHandle.Alloc(_command);
		}

		public void Show()
		{
			RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(308));
		}

		public void Hide()
		{
			RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(335));
		}

		public void Refresh()
		{
			RubyValue _rbRefresh = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(344));
		}

		public void Update()
		{
			RubyValue _rbUpdate = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(353));
		}

		public bool IsVisible
		{
			get
			{
				return (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(368));
			}
		}

	}
	internal class EmbeddedAssemblyLoader
	{
		private static readonly Assembly dependency;

		/// <summary>
		/// Both handlers are registered before Assembly.Load, so that loading by the
		/// '&amp;'-suffixed name goes through AssemblyResolver.
		/// </summary>
		static EmbeddedAssemblyLoader()
		{
			System.AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ResResolver);
			System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);
			var _thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var _resourceName = GetShortName(_thisAssembly) + '&';
			dependency = System.Reflection.Assembly.Load(_resourceName);
		}

		public EmbeddedAssemblyLoader()
		{
		}

		/// <summary>
		/// Empty; calling it only makes the static constructor run first.
		/// </summary>
		internal static void Initialize()
		{
		}

		/// <summary>
		/// Any name that starts with the executing assembly's simple name plus '&amp;' is served
		/// from the manifest resource of exactly that name, decoded by PayloadDecryptor and loaded
		/// from bytes. Any other name gives null, which leaves the request to other handlers.
		/// </summary>
		private static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
		{
			var _thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var _resourceName = GetShortName(_thisAssembly) + '&';

			if(args.Name.StartsWith(_resourceName))
			{
				var _stream = _thisAssembly.GetManifestResourceStream(_resourceName);
				var _data = PayloadDecryptor.DecryptOrFallback(97L, _stream);
				return Assembly.Load(_data);
			}

			return null;
		}

		private static string GetShortName(Assembly _input)
		{
			
			var _name = _input.FullName;
			int index = _name.IndexOf(',');
			if(index >= 0)
			{
				_name = _name.Substring(0, index);
			}
			return _name;
		}

		/// <summary>
		/// While dependency is still null, for example during the static constructor, this returns
		/// null. Otherwise it returns dependency only when one of its resource names equals the
		/// requested name exactly.
		/// </summary>
		private static Assembly ResResolver(object sender, ResolveEventArgs args)
		{
			if(dependency == null)
				return dependency;

			var _names = dependency.GetManifestResourceNames();
			foreach(var _name in _names)
			{
				if(_name == args.Name)
					return dependency;
			}

			return null;
		}
	}
	public class UiDispatcher : IUiFactory
	{
		private static readonly RubyValue s_UiModule;

		static UiDispatcher()
		{
			s_UiModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
		}

		public IToolbar CreateToolbar(string _name)
		{
			RubyToolbar _new =
				new RubyToolbar(_name);
			return _new;
		}

		public IWidget CreateWidget(string _label)
		{
			return new RubyControl(_label);
		}

		/// <summary>
		/// The options string is passed to the method at index 400 on UiModule, and the Ruby result
		/// is wrapped in a CachedPage.
		/// </summary>
		public IWindow CreateWindow(string _options)
		{
			return new CachedPage(RubyApi.CallMethod(RubyApi.Interpreter, UiModule, (RubyId)StringTable.GetString(400), (RubyValue)_options));
		}

		/// <summary>
		/// BlockingCollection lets any thread enqueue. The action runs only when Ruby next calls
		/// Ruby_SketchupUpdate.
		/// </summary>
		public void Post(Action _act)
		{
			m_ActionsQueue.Add(_act);
		}

		public void PostWithWindow(Action<IWindow> _acts)
		{
			// The block's first argument is wrapped as the window given to the action, and
			// exceptions come back to Ruby as a raised exception.
			var _method = new RubyApi.RubyBlockCallback((Ruby, ArgV, ArgC, Args) =>
				{
					try
					{
						_acts(new CachedPage(Ruby));
						return RubyValue.Nil;
					}
					catch(System.Exception _ex)
					{
						return RubyApi.RaiseException(_ex);
					}
				});
			// The delegate is otherwise only a local, and this handle keeps it reachable after the
			// method returns.
			System.Runtime.InteropServices.GCHandle _h = System.Runtime.InteropServices.GCHandle.Alloc(_method);
				
			var _t = RubyApi.Interpreter.rb_block_call(UiModule, (RubyId)StringTable.GetString(409), 0, new RubyValue[] {}, _method, RubyValue.Nil);
		}

		public static RubyValue UiModule
		{
			get
			{
				return s_UiModule;
			}
		}
		
		/// <summary>
		/// TryTake does not block, so the loop drains what is queued and returns. If an action
		/// throws, the loop stops and the remaining actions stay queued for the next call.
		/// </summary>
		private RubyValue Ruby_SketchupUpdate(RubyValue _self, RubyValue _argv, int _argc, RubyValue[] _args)
		{
			try
			{
				while(m_ActionsQueue.TryTake(out var _act))
				{
					_act();
				}
			}
			catch(System.Exception _ex)
			{
				return RubyApi.RaiseException(_ex);
			}
			return RubyValue.Nil;
		}

		private readonly System.Collections.Concurrent.BlockingCollection<Action> m_ActionsQueue =
			new System.Collections.Concurrent.BlockingCollection<Action>();
	
		readonly int _id;
		readonly RubyApi.RubyBlockCallback Sketchup_Update_Event;

		/// <summary>
		/// Registers Ruby_SketchupUpdate through a block call with the arguments 1 and true, and
		/// keeps the numeric result in _id.
		/// </summary>
		public UiDispatcher()
		{
			Sketchup_Update_Event = new RubyApi.RubyBlockCallback(Ruby_SketchupUpdate);
			_id = (int)((System.Int64)RubyApi.Interpreter.rb_block_call(UiModule, (RubyId)StringTable.GetString(458), 2, new RubyValue[]{(RubyValue)1, RubyValue.True}, Sketchup_Update_Event, RubyValue.Nil));
		}
		
	}
	public class SymbolCache : ISymbolResolver
	{
		private static readonly RubyValue UiModule;

		static SymbolCache()
		{
			UiModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
		}

		public SymbolCache()
		{}

		/// <summary>
		/// The first request for a path calls Ruby with the path and two zeros, and it stores the
		/// result narrowed from long to int. Later requests for that path return the stored int
		/// without calling Ruby.
		/// </summary>
		public int GetSymbolId(string _path)
		{
			if(!m_Mappings.ContainsKey(_path))
			{ 
				RubyValue _null = (RubyValue)0;
				RubyValue _res = RubyApi.CallMethod(RubyApi.Interpreter, UiModule, (RubyId)StringTable.GetString(481), (RubyValue)_path, _null, _null);
				m_Mappings[_path] = (int)((long)_res);
			}

			return m_Mappings[_path];
		}

		/// <summary>
		/// The int is converted to a RubyValue and passed as the only argument of the method at
		/// index 508 on UiModule.
		/// </summary>
		public void SetValue(int _command)
		{
			RubyValue _cmd = (RubyValue)_command;
			RubyApi.CallMethod(RubyApi.Interpreter, UiModule, (RubyId)StringTable.GetString(508), _cmd);
		}

		private readonly System.Collections.Generic.Dictionary<string, int> m_Mappings =
			new System.Collections.Generic.Dictionary<string, int>();
	}
}
