/*
 * Turns a flat float array into an array of floats, vec2, vec3 or vec4 by grouping consecutive
 * values, and can map each element through selectMethod.
 */
using System;
using System.Linq;
using GlmSharp;

namespace Eltador.FileFormats.AssetFormat.Serialization
{
    public static class VectorArrayConverter
    {
        public static T[] CreateVectors<T>(float[] floatArray, Func<T, T>? selectMethod = null)
        {
            T[]? resultList;
            int i;

            if (typeof(T) == typeof(float))
            {
                // For float the input array itself is returned without copying. Only when
                // selectMethod is given is a new array built.
                var t = floatArray as T[];
                if (selectMethod != null)
                {
                    return t!.Select(selectMethod).ToArray();
                }

                return t!;
            }

            i = 0;
            if (typeof(T) == typeof(vec2))
            {
                // Length must be a multiple of the component count. For example, 6 floats give 3
                // vec2, but 5 floats allocate 2 slots and then read index 5, which throws
                // IndexOutOfRangeException.
                resultList = new T[floatArray.Length / 2];
                for (var index = 0; index < floatArray.Length; index += 2)
                {
                    // SetValue goes through the non-generic Array API, because a vec2 cannot be
                    // assigned to a T slot directly.
                    resultList.SetValue(new vec2(floatArray[index], floatArray[index + 1]), i++);
                }
            }
            else if (typeof(T) == typeof(vec3))
            {
                resultList = new T[floatArray.Length / 3];
                for (var index = 0; index < floatArray.Length; index += 3)
                {
                    resultList.SetValue(new vec3(floatArray[index], floatArray[index + 1], floatArray[index + 2]), i++);
                }
            }
            else if (typeof(T) == typeof(vec4))
            {
                resultList = new T[floatArray.Length / 4];
                for (var index = 0; index < floatArray.Length; index += 4)
                {
                    resultList.SetValue(new vec4(floatArray[index], floatArray[index + 1], floatArray[index + 2], floatArray[index + 3]), i++);
                }
            }
            else
            {
                // Any element type other than float, vec2, vec3 or vec4 is rejected.
                throw new NotSupportedException();
            }

            if (selectMethod != null)
            {
                return resultList.Select(selectMethod).ToArray();
            }

            return resultList;
        }
    }
}
