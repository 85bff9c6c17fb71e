using System;

namespace SceneModel
{
    /// <summary>
    /// Read-only. Listing keys, deleting keys and assigning values all throw.
    /// </summary>
    public class NativeAttributeDictionary : ModelElement, IAttributeDictionary, IElement
    {
        private readonly AttributeDictionary native;

        public NativeAttributeDictionary(ModelDocument2 nativeModel, AttributeDictionary native, IElement parent) : base(nativeModel, (Entity)native, parent)
        {
            this.native = native;
        }

        /// <summary>
        /// Returns null unless the stored value has type code 9 (Array here), the native string
        /// type. The finally block releases the native TypedValue even if the cast throws.
        /// </summary>
        public string this[string key] 
        {
            get
            {
                TypedValue value = TypedValue.Create();
                try
                {
                    native.GetValue(key, ref value);
                    if (value.GetValueType() != TypedValueType.Array)
                        return null;
                    else
                        return (string)value;
                }
                finally
                {
                    value.Release();
                }
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string[] GetKeys()
        {
            throw new NotSupportedException();
        }
        
        public void DeleteKey(string key)
        {
            throw new NotSupportedException();
        }
    }
}
