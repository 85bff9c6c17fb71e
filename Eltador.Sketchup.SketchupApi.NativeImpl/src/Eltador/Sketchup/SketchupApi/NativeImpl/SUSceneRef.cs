/*
 * Wraps a native scene handle and exposes its settings as properties, each read through a fresh
 * native call whose status is ignored. Name uses a temporary native string that is released even
 * if conversion throws. Several hidden-state getters catch NullReferenceException: UseHidden and
 * UseSectionPlanes then report false, while UseHiddenGeometry and UseHiddenObjects fall back to
 * UseHidden.
 */
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUSceneRef
    {
        public IntPtr Handle { get; set; }

        /// <summary>
        /// Each conversion to SUEntityRef is a native call, not a field copy.
        /// </summary>
        public static implicit operator SUEntityRef(SUSceneRef scene)
        {
            return NativeApi.Do.SUSceneToEntity(scene);
        }
        
        public bool UseCamera
        {
            get
            {
                NativeApi.Do.SUSceneGetUseCamera(this, out var r);
                return r;
            }
        }

        public SUCameraRef Camera
        {
            get
            {
                NativeApi.Do.SUSceneGetCamera(this, out var r);
                return r;
            }
        }

        public string Name
        {
            get
            {
                // The string must exist before SUSceneGetName can write into it; finally frees it
                // after ToString has copied the text out.
                var str = SUStringRef.Create();
                try
                {
                    NativeApi.Do.SUSceneGetName(this, ref str);
                    return str.ToString();
                }
                finally
                {
                    str.Release();
                }
            }
        }

        public bool UseShadowInfo
        {
            get
            {
                NativeApi.Do.SUSceneGetUseShadowInfo(this, out var r);
                return r;
            }
        }

        public SUShadowInfoRef ShadowInfo
        {
            get
            {
                NativeApi.Do.SUSceneGetShadowInfo(this, out var shadowInfo);
                return shadowInfo;
            }
        }
        
        public bool UseRenderingOptions
        {
            get
            {
                NativeApi.Do.SUSceneGetUseRenderingOptions(this, out var r);
                return r;
            }
        }

        public bool UseHidden
        {
            get
            {
                try
                {
                    NativeApi.Do.SUSceneGetUseHidden(this, out var r);
                    return r;

                }
                catch (NullReferenceException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Falls back to UseHidden; if that call also throws, UseHidden returns false, so the
        /// result here is false.
        /// </summary>
        public bool UseHiddenGeometry
        {
            get
            {
                try
                {
                    NativeApi.Do.SUSceneGetUseHiddenGeometry(this, out var r);
                    return r;
                }
                catch (NullReferenceException)
                {
                    return UseHidden;
                }
            }
        }

        public bool UseHiddenObjects
        {
            get
            {
                try
                {
                    NativeApi.Do.SUSceneGetUseHiddenObjects(this, out var r);
                    return r;

                }
                catch (NullReferenceException)
                {
                    return UseHidden;
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours this getter catches nothing, so an exception from the call reaches
        /// the caller.
        /// </summary>
        public bool UseHiddenLayers
        {
            get
            {
                NativeApi.Do.SUSceneGetUseHiddenLayers(this, out var r);
                return r;
            }
        }

        public bool UseSectionPlanes
        {
            get
            {
                try
                {
                    NativeApi.Do.SUSceneGetUseSectionPlanes(this, out var r);
                    return r;
                }
                catch (NullReferenceException)
                {
                    return false;
                }
            }
        }
    }
}
