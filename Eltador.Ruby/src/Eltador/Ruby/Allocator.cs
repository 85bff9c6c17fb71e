/*
 * Maps .NET objects one to one onto Ruby data objects and back. Get(obj, baseClass) returns the
 * cached Ruby value for obj, or allocates a data object whose data pointer carries a fresh integer
 * id starting at 1. Get(value) reads that id back with ToInt32 and looks up the native object.
 * Both dictionaries share one Stub per object, and the Stub's free callback removes both entries,
 * so a native object maps to at most one Ruby value that Ruby has not freed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Ruby
{
    public static class Allocator<TNative>
        where TNative : class
    {
        private class Stub
        {
            public TNative NativeObject { get; set; }
            public RubyValue RubyValue { get; set; }
            /// <summary>
            /// Kept on the stub so the delegate handed to rb_data_object_alloc stays reachable
            /// while the stub sits in the tables.
            /// </summary>
            public RubyDataFunc FreeFunc { get; set; }
        }

        private static readonly Dictionary<int, Stub> Instances = new Dictionary<int, Stub>();
        private static readonly Dictionary<TNative, Stub> InstancesByNativeObject = new Dictionary<TNative, Stub>();
        private static int _nextId;

        /// <summary>
        /// Matches the RubyAllocFunc signature but always throws, so objects come only from
        /// Get(obj, baseClass).
        /// </summary>
        public static RubyValue Allocate(RubyValue baseClass)
        {
            throw new NotSupportedException("instances can not be created from ruby code");
        }

        public static TNative Get(RubyValue value)
        {
            var ptr = new RData(value.IntPtr).ExtractPointer();
            return Instances[ptr.ToInt32()].NativeObject;
        }

        public static RubyValue Get(TNative obj, RubyValue baseClass)
        {
            if (InstancesByNativeObject.TryGetValue(obj, out var stub))
                return stub.RubyValue;

            var id = Interlocked.Increment(ref _nextId);
            stub = new Stub()
            {
                FreeFunc = () =>
                {
                    Instances.Remove(id);
                    InstancesByNativeObject.Remove(obj);
                }
            };

            var result = Do.rb_data_object_alloc(baseClass, id, null, stub.FreeFunc);
            stub.NativeObject = obj;
            Instances[id] = stub;
            InstancesByNativeObject[obj] = stub;
            stub.RubyValue = result;
            // The tables hold obj for as long as the interpreter holds result, and its free callback
            // drops them; result is not registered for marking, since the tables would keep it
            // marked for good.
            return result;
        }
    }
}
