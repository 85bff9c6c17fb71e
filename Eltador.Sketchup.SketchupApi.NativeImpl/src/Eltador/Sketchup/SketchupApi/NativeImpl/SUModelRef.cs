/*
 * Wraps a native model handle and turns model-level queries into managed arrays and values. A
 * model is loaded with CreateFromFile and freed with Release on the same variable, because the
 * native release receives this struct by ref. GetVersion, GetStatistics and CreateFromFile throw
 * when the status is not SU_ERROR_NONE; the other getters ignore the status and return whatever
 * the native side wrote.
 */
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUModelRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// Throws a plain Exception naming the status, e.g. "Result: SU_ERROR_INVALID_INPUT".
        /// </summary>
        public Tuple<int, int, int> GetVersion()
        {
            var result = NativeApi.Do.SUModelGetVersion(this, out var major, out var minor, out var build);
            if (result != SUResult.SU_ERROR_NONE)
            {
                throw new Exception("Result: " + result);
            }

            return Tuple.Create(major, minor, build);
        }

        public int[] GetStatistics()
        {
            // Eight slots is the fixed size the native call writes into.
            var statistics = new int[8];
            var result = NativeApi.Do.SUModelGetStatistics(this, statistics);
            if (result != SUResult.SU_ERROR_NONE)
            {
                throw new Exception("Result: " + result);
            }

            return statistics;
        }

        public static SUModelRef CreateFromFile(string filePath)
        {
            var result = NativeApi.Do.SUModelCreateFromFile(out var model, filePath);
            if (result != SUResult.SU_ERROR_NONE)
            {
                // Load failures carry both the path and the status.
                throw new DocumentLoadException(filePath, result);
            }

            return model;
        }

        public void Release()
        {
            // ref this lets the native release update this copy's handle; other copies of the
            // struct keep the old handle.
            NativeApi.Do.SUModelRelease(ref this);
        }

        public SUEntitiesRef GetEntities()
        {
            NativeApi.Do.SUModelGetEntities(this, out var entities);
            return entities;
        }

        public SUMaterialRef[] GetMaterials()
        {
            // Count first, then fill an array of exactly that size; the returned written count is
            // discarded.
            NativeApi.Do.SUModelGetNumMaterials(this, out var count);
            var materials = new SUMaterialRef[count];
            NativeApi.Do.SUModelGetMaterials(this, count, materials, out var _);
            return materials;
        }
        
        public SUAttributeDictionaryRef[] GetAttributeDictionaries()
        {
            NativeApi.Do.SUModelGetNumAttributeDictionaries(this, out var count);
            var dictionaries = new SUAttributeDictionaryRef[count];
            NativeApi.Do.SUModelGetAttributeDictionaries(this, count, dictionaries, out var _);
            return dictionaries;
        }

        public SUComponentDefinitionRef[] GetComponentDefinitions()
        {
            NativeApi.Do.SUModelGetNumComponentDefinitions(this, out var count);
            var defintions = new SUComponentDefinitionRef[count];
            NativeApi.Do.SUModelGetComponentDefinitions(this, count, defintions, out var _);
            return defintions;
        }
        
        
        public SULayerRef GetLayerZero()
        {
            var layers = new SULayerRef[1];
            // Only one slot is requested, so only the first layer is read; if nothing is written,
            // the default zero handle is returned.
            NativeApi.Do.SUModelGetLayers(this, 1, layers, out var _);
            return layers[0];
        }
        
        public SUCameraRef GetCamera()
        {
            NativeApi.Do.SUModelGetCamera(this, out var camera);
            return camera;
        }

        public SUSceneRef[] GetScenes()
        {
            NativeApi.Do.SUModelGetNumScenes(this, out var count);
            var scenes = new SUSceneRef[count];
            NativeApi.Do.SUModelGetScenes(this, count, scenes, out var _);
            return scenes;
        }
    }
}
