using System.Runtime.InteropServices;


namespace RubyBindings
{
	// Type definition for the ruby wrapper class of a model observer.
	internal static class ClassBinding
	{
		// Uninitialized type object or wrapper class.
		private static readonly RubyValue _type_definition;

		// Type initializer.
		static ClassBinding()
		{
			// Get the surrounding namespace and the base class, then define the ruby class.
			RubyValue surroundingNamespace = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
			// The base class is looked up in a second namespace while the new class is defined in
			// the first, both under the same constant name.
			RubyValue nestedNamespace = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
			RubyValue baseClass = RubyApi.Interpreter.rb_const_get(nestedNamespace, (RubyId)StringTable.GetString(5158));
			// rb_define_class_under returns the existing class if one with this name already
			// exists, but raises if that class has a different superclass.
			_type_definition = RubyApi.Interpreter.rb_define_class_under(surroundingNamespace, StringTable.GetString(5158), baseClass);

			// The allocator must be registered before any Ruby code calls new, so instances are
			// created as wrappers around a managed RubyObject2.
			RubyApi.CreateNativeFunc(RubyApi.Interpreter, _type_definition, new RubyApi.NativeFuncNoArgs(RubyWrapper<RubyObject2>.Allocate));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5185), new RubyApi.NativeFuncTwoArgs(OnModelEvent1));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5224), new RubyApi.NativeFuncTwoArgs(OnModelEvent2));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5255), new RubyApi.NativeFuncTwoArgs(OnModelEvent3));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5284), new RubyApi.NativeFuncTwoArgs(OnModelEvent4));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5321), new RubyApi.NativeFuncTwoArgs(OnModelEvent5));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5360), new RubyApi.NativeFuncTwoArgs(OnModelEvent6));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5397), new RubyApi.NativeFuncTwoArgs(OnModelEvent7));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5432), new RubyApi.NativeFuncTwoArgs(OnModelEvent8));
			RubyApi.DefineMethod(RubyApi.Interpreter, _type_definition, StringTable.GetString(5469), new RubyApi.NativeFuncTwoArgs(OnModelEvent9));
		}

		// Wrap the provided csharp object as ruby object and return it.
		public static RubyValue WrapObject(RubyObject2 csObject)
		{
			return RubyWrapper<RubyObject2>.Unwrap(csObject, _type_definition);
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent1(RubyValue rcvr_, RubyValue model_)
		{
			// Each call builds a fresh Model around the passed Ruby value, so the observer gets a
			// new wrapper per notification.
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent1((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent3(RubyValue rcvr_, RubyValue model_)
		{
			RubyObject2 target = RubyWrapper<RubyObject2>.Unwrap(rcvr_);
			Model argument = new Model(model_);
			target.OnModelEvent3((IBlockArgument)argument);
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer on the next timer tick.
		private static RubyValue OnModelEvent2(RubyValue rcvr_, RubyValue model_)
		{
			RubyObject2 target = RubyWrapper<RubyObject2>.Unwrap(rcvr_);
			Model argument = new Model(model_);

			// To make sure the delegate callback gets registered properly, we need to make sure
			// it remains active after exiting from the managed side.
			//
			// The gchandle is allocated here, but it is only freed once the delegate
			// is actually invoked.
			GCHandle handle = default(GCHandle);
			// The lambda captures the handle variable itself, not its current value, so Free sees
			// the handle assigned after the lambda is built.
			RubyApi.RubyBlockCallback callback = (yieldedArg, callbackArg, argc, argv) =>
			{
				// Freeing first releases the delegate even if the observer call below throws; the
				// delegate stays reachable here because it is already executing.
				handle.Free();
				target.OnModelEvent2((IBlockArgument)argument);
				return RubyValue.Nil;
			};
			// Without this handle the delegate could be collected while Ruby still holds only a
			// native pointer to it, and the later tick would call into freed memory.
			handle = GCHandle.Alloc(callback);

			RubyValue timerModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
			// Two arguments are passed, zero and false, so the block runs once on a later tick
			// rather than now; the observer is therefore never called before this method returns.
			RubyApi.Interpreter.rb_block_call(timerModule, (RubyId)StringTable.GetString(458), 2, new RubyValue[] { (RubyValue)0, RubyValue.False }, callback, RubyValue.Nil);

			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent4(RubyValue rcvr_, RubyValue model_)
		{
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent4((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent5(RubyValue rcvr_, RubyValue model_)
		{
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent5((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent6(RubyValue rcvr_, RubyValue model_)
		{
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent6((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent7(RubyValue rcvr_, RubyValue model_)
		{
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent7((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent8(RubyValue rcvr_, RubyValue model_)
		{
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent8((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}

		// Callback forwarding the model to the wrapped observer.
		private static RubyValue OnModelEvent9(RubyValue rcvr_, RubyValue model_)
		{
			RubyWrapper<RubyObject2>.Unwrap(rcvr_).OnModelEvent9((IBlockArgument)new Model(model_));
			return RubyValue.Nil;
		}
	}
}
