/*
 * Keeps Ruby values that .NET objects hold from being collected by Ruby's garbage collector. The
 * static constructor allocates a Ruby data object whose mark function is Mark, and stores it as a
 * constant in a module so Ruby keeps it reachable. Each wrapper registers itself through a weak
 * reference when it is constructed, and KeepAlive adds owner-value pairs. Mark gathers the values
 * of entries whose owners are still alive, pins them and marks them, and it drops entries whose
 * owners were collected. Wrappers compare and hash by their Ruby value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RubyInterop
{
    public abstract class NativeWrapper : IRubyValueHolder, IEquatable<IRubyValueHolder>
    {
        /// <summary>
        /// Held weakly so .NET can still collect wrappers; Mark removes the dead entries.
        /// </summary>
        static readonly List<WeakReference<NativeWrapper>> instances;
        /// <summary>
        /// Pairs an owner, held weakly, with a value that is marked for as long as the owner lives.
        /// </summary>
        static readonly List<Tuple<WeakReference<object>, RubyValue>> keptAlive;

        static readonly RubyValue markerObject;

        /// <summary>
        /// Held in a static field so the delegate stays reachable while Ruby keeps a pointer to it.
        /// </summary>
        static readonly RubyInterop2.VoidCallback markCallback;

        RubyValue rubyValue;

        static NativeWrapper()
        {
            instances = new List<WeakReference<NativeWrapper>>();
            keptAlive = new List<Tuple<WeakReference<object>, RubyValue>>();

            markCallback = Mark;
            markerObject = RubyInterop2.Api.rb_data_object_alloc(RubyInterop2.Object, IntPtr.Zero, markCallback, null);

            var module = RubyInterop2.Api.rb_define_module(StringTable.ReadEmbeddedString(256));
            RubyInterop2.Api.rb_const_set(module, (Symbol)StringTable.ReadEmbeddedString(271), markerObject);
        }

        protected NativeWrapper(RubyValue value)
        {
            Value = value;
            instances.Add(new WeakReference<NativeWrapper>(this));
        }

        public bool Equals(IRubyValueHolder other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Value.Equals(other.Value);
        }

        public RubyValue Value
        {
            get { return rubyValue; }
            protected set { rubyValue = value; }
        }

        public static void KeepAlive(object owner, RubyValue value)
        {
            keptAlive.Add(new Tuple<WeakReference<object>, RubyValue>(new WeakReference<object>(owner), value));
        }

        private static void Mark()
        {
            var index = 0;
            // Sized for the case where every entry is live; index counts only the slots actually
            // filled.
            var values = new RubyValue[instances.Count + keptAlive.Count];

            var removedInstances = instances.RemoveAll(reference =>
            {
                NativeWrapper owner;

                if (reference.TryGetTarget(out owner))
                {
                    values[index] = owner.Value;
                    index++;
                    return false;
                }

                return true;
            });

            // Keeps filling values after the wrapper entries, using the same index.
            var removedKeptAlive = keptAlive.RemoveAll(reference =>
            {
                object owner;

                if (reference.Item1.TryGetTarget(out owner))
                {
                    values[index] = reference.Item2;
                    index++;
                    return false;
                }

                return true;
            });

            // Pinned so the array's address stays fixed while Ruby scans it.
            var handle = GCHandle.Alloc(values, GCHandleType.Pinned);

            try
            {
                var start = handle.AddrOfPinnedObject();
                // Covers index entries of 8 bytes each; with 3 live values, end is 24 bytes past
                // start.
                var end = start + 8 * index;
                RubyInterop2.Api.rb_gc_mark_locations(start, end);
            }

            finally
            {
                handle.Free();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            var id = obj as IRubyValueHolder;

            if (id != null)
                return Equals(id);

            return false;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(NativeWrapper left, NativeWrapper right)
        {
            // Static object.Equals handles nulls and then calls the override, so two wrappers of
            // the same Ruby value are equal.
            return Equals(left, right);
        }

        public static bool operator !=(NativeWrapper left, NativeWrapper right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
