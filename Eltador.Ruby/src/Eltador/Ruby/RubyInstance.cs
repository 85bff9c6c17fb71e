/*
 * Base for C# wrappers of Ruby values; it keeps those values from Ruby's GC while the wrapper, or
 * a registered native object, is alive. Each constructor and RegisterAllocatedInstance records a
 * weak reference. A marker data object, stored as constant Eltador::CSharp_Marker, has Mark as its
 * mark callback. Each time Ruby's GC marks it, Mark drops dead entries and marks the values of the
 * rest. Equality and hashing go by the wrapped Value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Eltador.Ruby
{
    public abstract class RubyInstance : IRubyInstance, IEquatable<IRubyInstance>
    {
        private static readonly RubyValue MarkObject;
        private static readonly RubyApi.RubyDataFunc MarkFunc;
        /// <summary>
        /// Weak references, so being registered does not keep a wrapper alive in .NET; Mark prunes
        /// dead ones.
        /// </summary>
        private static readonly List<WeakReference<RubyInstance>> Instances;
        /// <summary>
        /// Pairs of a weakly held native object and the Ruby value to mark while that object lives.
        /// </summary>
        private static readonly List<Tuple<WeakReference<object>, RubyValue>> AllocatedInstances;

        static RubyInstance()
        {
            Instances = new List<WeakReference<RubyInstance>>();
            AllocatedInstances = new List<Tuple<WeakReference<object>, RubyValue>>();
            // Kept in a static field so the delegate handed to native code stays reachable.
            MarkFunc = Mark;
            var markPtr = new IntPtr(42);
            // Runs on first use of RubyInstance, so RubyApi.Initialize must have run by then.
            MarkObject = RubyApi.Do.rb_data_object_alloc(RubyApi.Object, markPtr, MarkFunc, null);
            var module = RubyApi.Do.rb_define_module("Eltador");
            // Holding the marker in a constant keeps it reachable, so its mark callback runs each
            // time the GC marks it.
            RubyApi.Do.rb_const_set(module, "CSharp_Marker", MarkObject);
        }

        protected RubyInstance(RubyValue value)
        {
            Value = value;
            Instances.Add(new WeakReference<RubyInstance>(this));
        }

        public bool Equals(IRubyInstance other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Value.Equals(other.Value);;
        }

        public RubyValue Value { get; protected set; }

        /// <summary>
        /// The wrapped value, under the name the SketchUp API wrappers read it by.
        /// </summary>
        protected RubyValue value => Value;

        public static void RegisterAllocatedInstance(object nativeObj, RubyValue value)
        {
            AllocatedInstances.Add(new Tuple<WeakReference<object>, RubyValue>(new WeakReference<object>(nativeObj), value));
        }

        static void Mark()
        {
            int idx = 0;
            // Sized for every entry; after dead ones are skipped only the first idx slots are
            // filled.
            var instances = new RubyValue[Instances.Count + AllocatedInstances.Count];

            Instances.RemoveAll(x =>
            {
                if (x.TryGetTarget(out var instance))
                {
                    instances[idx++] = instance.Value;
                    return false;
                }
                return true;
            });

            AllocatedInstances.RemoveAll(x =>
            {
                // The native object is only tested for liveness; its paired Ruby value is what
                // gets marked.
                if (x.Item1.TryGetTarget(out var _))
                {
                    instances[idx++] = x.Item2;
                    return false;
                }
                return true;
            });

            // Pinned so the .NET GC cannot move the array while Ruby scans it as raw memory.
            var free = GCHandle.Alloc(instances, GCHandleType.Pinned);
            try
            {
                var start = free.AddrOfPinnedObject();
                // 8 bytes per RubyValue: for example, 3 live entries give a 24-byte range, and the
                // unused tail is not scanned.
                var end = start + 8 * idx;
                RubyApi.Do.rb_gc_mark_locations(start, end);
            }
            finally
            {
                free.Free();
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is IRubyInstance x && Equals(x);
        }

        public override int GetHashCode()
        {
            // Hashes by Value, consistent with Equals, so equal wrappers land in the same bucket.
            return Value.GetHashCode();
        }

        public static bool operator ==(RubyInstance left, RubyInstance right)
        {
            // object.Equals handles null on either side before calling the Equals override.
            return Equals(left, right);
        }

        public static bool operator !=(RubyInstance left, RubyInstance right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
