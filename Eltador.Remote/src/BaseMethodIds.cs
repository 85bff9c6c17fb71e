namespace Eltador.Remote
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Well-known method IDs that each <see cref="IRemoteContext"/> derived class
    /// must support.
    /// </summary>
    public static class BaseMethodIds
    {
        private static readonly Dictionary<MethodId, string> MethodNames;

        /// <summary>
        /// Method ID for <see cref="RefCounting"/>.<see cref="RefCounting.AddRef"/>.
        /// </summary>
        public static MethodId AddRef { get; private set; }
        
        /// <summary>
        /// Method ID for <see cref="RefCounting"/>.<see cref="RefCounting.Release"/>.
        /// </summary>
        public static MethodId Release { get; private set; }
        
        /// <summary>
        /// Method ID for <see cref="ArrayWrapper{T}.Initialize"/>.
        /// </summary>
        public static MethodId Array_Initialize { get; private set; }

        /// <summary>
        /// Fills every public static property by reflection, so a new well-known method only needs
        /// a property here. Two names with the same hash would make Add throw on startup.
        /// </summary>
        static BaseMethodIds()
        {
            MethodNames = new Dictionary<MethodId, string>();
            
            foreach (var prop in typeof(BaseMethodIds).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                var methodId = ComputeMethodId(prop.Name);
                
                prop.SetValue(null, methodId);
                MethodNames.Add(methodId, prop.Name);
            }
        }

        public static bool TryGetMethodName(MethodId methodId, out string name)
            => MethodNames.TryGetValue(methodId, out name);
        
        /// <summary>
        /// Deterministic string hash (seed 23, factor 31, wrapping on overflow), so both processes
        /// derive the same id from the same name. "A" gives 23*31+65 = 778.
        /// </summary>
        public static MethodId ComputeMethodId(string name)
            => new MethodId(name.Aggregate(23, (current, c) => unchecked(current * 31 + c)));
    }
}
