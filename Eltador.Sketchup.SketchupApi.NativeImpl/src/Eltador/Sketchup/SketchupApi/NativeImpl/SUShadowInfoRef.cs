/*
 * Reads a shadow setting by key into a newly created typed value that the caller must release.
 */
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUShadowInfoRef
    {
        public IntPtr Handle { get; set; }

        public SUTypedValueRef GetValue(string key)
        {
            var typedValue = SUTypedValueRef.Create();
            try
            {
                NativeApi.Do.SUShadowInfoGetValue(this, key, ref typedValue);
                return typedValue;
            }
            catch
            {
                // Released only on failure, before rethrowing.
                typedValue.Release();
                throw;
            }
        }
    }
}
