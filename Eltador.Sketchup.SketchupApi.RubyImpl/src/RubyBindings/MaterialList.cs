/*
 * Exposes a Ruby material collection: it reads the whole collection one index at a time, attaches
 * or detaches observers, and returns the current material. Items pass through Material.Wrap, so
 * nil and deleted entries follow its rules. The method ids for count, item and current are
 * resolved once at type initialization.
 */
namespace RubyBindings
{
    using System;
    internal class MaterialList : ILayerBase, IMaterialList
    {
        public MaterialList(RubyValue value) : base(value)
        {
        }
        private static readonly RubyId itemAtId = (RubyId)StringTable.GetString(3768);
        private static readonly RubyId countId = (RubyId)StringTable.GetString(3755);
        private static readonly RubyId currentId = (RubyId)StringTable.GetString(4190);
        /// <summary>
        /// Count is read once, then each index from 0 to count − 1 is fetched with its own call.
        /// With a count of 3, indices 0, 1 and 2 are read, and a count of 0 gives an empty array.
        /// Material.Wrap then turns each entry into null, a DeletedMaterial or a live Material.
        /// </summary>
        public IMaterial[] GetAllMaterials()
        {
            int count = (int)(long)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, MaterialList.countId);
            RubyValue[] array = new RubyValue[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, MaterialList.itemAtId, (RubyValue)i);
            }
            return Array.ConvertAll<RubyValue, IMaterial>(array, new Converter<RubyValue, IMaterial>(Material.Wrap));
        }
        /// <summary>
        /// The observer goes to Ruby as the value returned by
        /// PageCacheBinding2.WrapStore(observer), its only argument.
        /// </summary>
        public void AddObserver(IMaterialObserver observer)
        {
            RubyValue wrappedObserver = PageCacheBinding2.WrapStore(observer);
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(1607), wrappedObserver);
        }
        /// <summary>
        /// Uses the same PageCacheBinding2.WrapStore call as AddObserver before passing the value
        /// to the Ruby removal method.
        /// </summary>
        public void RemoveObserver(IMaterialObserver observer)
        {
            RubyValue wrappedObserver = PageCacheBinding2.WrapStore(observer);
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(1632), wrappedObserver);
        }
        public IMaterial Current
        {
            get
            {
                // Gives null when Ruby returns nil, through Material.Wrap.
                return Material.Wrap(RubyApi.CallMethod(RubyApi.Interpreter, base.Value, MaterialList.currentId));
            }
        }
    }
}
