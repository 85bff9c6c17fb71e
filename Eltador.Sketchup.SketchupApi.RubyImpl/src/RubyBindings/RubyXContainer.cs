/*
 * Registers a Ruby class whose instances hold RubyEventArgs and pass a dispatched call on to
 * Handle, and provides ObserverHub, which reads values from a Ruby module and attaches .NET
 * listeners and observers to Ruby objects. Change listeners added before the hub is ready are
 * queued. The first one queued starts a timer through rb_block_call with arguments 1 and true.
 * OnTimer polls until a constant exists and responds to a method, then cancels the timer, attaches
 * every queued listener and sets isReady so later listeners attach directly. Both paths lock
 * pendingListeners.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RubyBindings
{
    internal static class RubyRegistration
    {
        private static readonly RubyValue rubyClass;
        /// <summary>
        /// The static constructor runs once before first use, so Wrap and Dispatch always see
        /// rubyClass defined. The class is created under constant o, with superclass q looked up
        /// inside p.
        /// </summary>
        static RubyRegistration()
        {
            RubyValue o = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue p = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue q = RubyApi.Interpreter.rb_const_get(p, (RubyId)StringTable.GetString(5658));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(o, StringTable.GetString(5658), q);
            // The allocator gives each new Ruby instance a RubyEventArgs slot, which Dispatch
            // later reads back with Unwrap(self).
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<RubyEventArgs>.Allocate));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(5695), new RubyApi.MethodDelegate(Dispatch));
        }
        /// <summary>
        /// The kind argument is converted to long, then int, then MeasurementKind, so a Ruby
        /// integer 2 becomes (MeasurementKind)2. Ruby always gets nil back.
        /// </summary>
        private static RubyValue Dispatch(RubyValue self, RubyValue value, RubyValue kind)
        {
            RubyWrapper<RubyEventArgs>.Unwrap(self).Handle((IShadowInfo)new Measurement(value), (MeasurementKind)(int)(long)kind);
            return RubyValue.Nil;
        }
        /// <summary>
        /// Calls the two-argument Unwrap with args and rubyClass and returns the Ruby value it
        /// produces.
        /// </summary>
        public static RubyValue Wrap(RubyEventArgs args)
        {
            return RubyWrapper<RubyEventArgs>.Unwrap(args, rubyClass);
        }
    }
    public class ObserverHub : RubyHostBase
    {
        /// <summary>
        /// Stays false until OnTimer has attached the queued listeners. It is read and written only
        /// under the pendingListeners lock.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// Keeps a reference to the delegate handed to rb_block_call so it is not collected while
        /// the timer can still call it.
        /// </summary>
        private RubyApi.RubyBlockCallback timerCallback;
        /// <summary>
        /// Holds the value returned by rb_block_call, which OnTimer passes back to cancel the same
        /// timer.
        /// </summary>
        private int timerId;
        private static readonly RubyValue sketchupModule;
        private static readonly RubyValue gcClass;
        static ObserverHub()
        {
            sketchupModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            gcClass = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(5965));
            // This defines the module that RubyRegistration and SetLoadedFlag look up through the
            // same string-table entry.
            RubyApi.Interpreter.rb_define_module(StringTable.GetString(529));
        }
        private readonly List<ChangeListener> pendingListeners = new List<ChangeListener>();
        public static RubyValue SketchupModule => sketchupModule;
        public static RubyValue GcClass => gcClass;
        /// <summary>
        /// Each read makes a fresh Ruby call and a new Model wrapper, so callers get no cached
        /// instance.
        /// </summary>
        public IRubyArgument ActiveModel => new Model(RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(5734)));
        public string Label
        {
            get
            {
                string v = (string)RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(5759));
                string f = (string)RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(5776));
                // v is passed as format argument 0 and f as argument 1.
                return System.String.Format(StringTable.GetString(5791), v, f);
            }
        }
        public void AddModelObserver(IPageStore store)
        {
            RubyValue wrapped = PageCacheBinding.WrapPageStore(store);
            RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(1607), wrapped);
        }
        public void AddChangeListener(ChangeListener listener)
        {
            lock (pendingListeners)
            {
                // Once ready, a listener is wrapped and attached at once, without the Prepare call
                // that queued listeners get.
                if (isReady)
                {
                    RubyValue wrapped = ColorBinding.WrapColorRegistry(listener);
                    RubyValue app = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(5089));
                    RubyApi.CallMethod(RubyApi.Interpreter, app, (RubyId)StringTable.GetString(1607), wrapped);
                    return;
                }
                pendingListeners.Add(listener);
                // Only the first queued listener starts the timer, so one timer serves every
                // listener that waits.
                if (pendingListeners.Count == 1)
                {
                    RubyValue timerHost = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
                    timerCallback = OnTimer;
                    // The timer's result is cast through long to int and kept so OnTimer can
                    // cancel it.
                    timerId = (int)(long)RubyApi.Interpreter.rb_block_call(timerHost, (RubyId)StringTable.GetString(458), 2, new RubyValue[] { (RubyValue)1, RubyValue.True }, timerCallback, RubyValue.Nil);
                }
            }
        }
        public void AddSelectionObserver(SelectionObserver observer)
        {
            RubyValue wrapped = FaceBinding.Wrap(observer);
            RubyValue target = RubyApi.Interpreter.rb_const_get(SketchupModule, (RubyId)StringTable.GetString(5806));
            RubyApi.CallMethod(RubyApi.Interpreter, target, (RubyId)StringTable.GetString(5817), wrapped);
        }
        /// <summary>
        /// If either check fails, nil is returned and the timer stays active, so the checks run
        /// again on the next tick.
        /// </summary>
        private RubyValue OnTimer(RubyValue self, RubyValue data, int argc, RubyValue[] argv)
        {
            if ((bool)RubyApi.CallMethod(RubyApi.Interpreter, RubyApi.Object, (RubyId)StringTable.GetString(5060), (RubyValue)StringTable.GetString(5089)))
            {
                RubyValue app = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(5089));
                if ((bool)RubyApi.CallMethod(RubyApi.Interpreter, app, (RubyId)StringTable.GetString(5102), (RubyValue)StringTable.GetString(1607)))
                {
                    RubyValue timerHost = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
                    // The timer is cancelled before the listeners are attached, using the id
                    // stored when it started.
                    RubyApi.CallMethod(RubyApi.Interpreter, timerHost, (RubyId)StringTable.GetString(5868), (RubyValue)timerId);
                    lock (pendingListeners)
                    {
                        foreach (ChangeListener listener in pendingListeners)
                        {
                            // Prepare runs on each queued listener before it is wrapped and
                            // attached.
                            listener.Prepare();
                            RubyValue wrapped = ColorBinding.WrapColorRegistry(listener);
                            RubyApi.CallMethod(RubyApi.Interpreter, app, (RubyId)StringTable.GetString(1607), wrapped);
                        }
                        // Setting this inside the same lock means a concurrent AddChangeListener
                        // either queued before this loop or sees isReady and attaches directly.
                        isReady = true;
                    }
                }
            }
            return RubyValue.Nil;
        }
        public void SetLoadedFlag()
        {
            RubyApi.Interpreter.rb_const_set(RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529)), (RubyId)StringTable.GetString(5889), RubyValue.True);
        }
        public void SetName(string name)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(5912), (RubyValue)name);
        }
        public void SetProperty(string first, string second)
        {
            // This calls the same method as SetName twice, pairing first with 1 and second with 2.
            RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(5912), (RubyValue)first, (RubyValue)1);
            RubyApi.CallMethod(RubyApi.Interpreter, SketchupModule, (RubyId)StringTable.GetString(5912), (RubyValue)second, (RubyValue)2);
        }
        public string FormatMeasure(double value)
        {
            RubyValue formatter = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(5943));
            // The double goes to a method on the looked-up constant, and the result is turned into
            // a string by a second call.
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, formatter, (RubyId)StringTable.GetString(245), (RubyValue)value);
            return (string)RubyApi.CallMethod(RubyApi.Interpreter, result, (RubyId)StringTable.GetString(5956));
        }
        public void InvokeAfter(System.Action callback, TimeSpan delay)
        {
            RubyValue timerHost = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(225));
            // The block captures the callback; it runs once, since the second argument passed is
            // nil.
            RubyApi.RubyBlockCallback block = (self, data, argc, argv) => { callback(); return RubyValue.Nil; };
            // TotalSeconds gives fractional seconds, so a 1500 ms delay is passed as 1.5.
            RubyApi.Interpreter.rb_block_call(timerHost, (RubyId)StringTable.GetString(458), 2, new RubyValue[] { (RubyValue)delay.TotalSeconds, RubyValue.Nil }, block, RubyValue.Nil);
            // The handle roots the block delegate so the garbage collector keeps it while Ruby may
            // still call it.
            GCHandle.Alloc(block);
        }
    }
}
