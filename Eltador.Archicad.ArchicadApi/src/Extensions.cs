/*
 * Wraps host API calls with managed-side housekeeping. A registered camera observer delegate is
 * held in a GC handle so it stays alive for native callbacks. An undoable callback runs so that a
 * managed exception cancels the undo scope and is rethrown once the host call returns. Materials
 * are found by name and read by index type, and any texture bytes the read left unloaded are
 * filled in with a second host call. Small helpers build light transformation matrices from
 * position, up and direction, and copy native pointers, spans and UTF-16 strings into managed
 * values.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using GlmSharp;
using ArchicadMaterialData = Eltador.Archicad.ArchicadApi.Materials.ArchicadMaterialData;

namespace Eltador.Archicad.ArchicadApi;

public static class HostApiExtensions
{
    /// <summary>
    /// Static, so one handle is shared by every IHostApi instance; it is a normal (unpinned) handle
    /// whose only job is to keep the last registered delegate from being collected while native
    /// code may call it.
    /// </summary>
    private static GCHandle? _sightObserverHandle;
    
    public static HostApiErrCode ACWAPI_RegisterSightObserver_Safe(this IHostApi hostApi, HostApi.OnCameraChangedMethod onCameraChanged)
    {
        HostApiErrCode callResult = hostApi.ACWAPI_RegisterSightObserver(onCameraChanged);
        
        // On success the previous handle is released before a new one is stored, so at most one
        // delegate is held: registering A and then B frees A's handle.
        if (callResult == HostApiErrCode.NO_ERROR && _sightObserverHandle.HasValue)
        {
            _sightObserverHandle.Value.Free();
            _sightObserverHandle = null;
        }
        
        // Only a successful registration with a non-null delegate is pinned; a null delegate leaves
        // no handle, and a failed call keeps the previous handle in place.
        if (callResult == HostApiErrCode.NO_ERROR && onCameraChanged != null)
        {
            _sightObserverHandle = GCHandle.Alloc(onCameraChanged);
        }
        
        return callResult;
    }
    
    public static HostApiErrCode ACWAPI_ExecuteInUndoScope_Safe(this IHostApi hostApi, string undoName, HostApi.UndoableCallback callback)
    {
        // Captured by the lambda below, so an exception raised inside the host call survives until
        // the host call has returned.
        ExceptionDispatchInfo? edi = null;
        
        // The wrapper turns any exception from the callback into APIERR_CANCEL, so the exception
        // never crosses into the host.
        HostApiErrCode callResult = hostApi.ACWAPI_ExecuteInUndoScope(undoName, svcCallback: () =>
        {
            try
            {
                return callback();
            }
            catch (Exception e)
            {
                edi = ExceptionDispatchInfo.Capture(e);
                return HostApiErrCode.APIERR_CANCEL; // This will cancel the undoable command and no changes will be applied.
            }
        });
        
        // Rethrows with the original stack trace after the scope has closed; when the callback
        // threw, the host's result code is never returned.
        edi?.Throw();
        
        return callResult;
    }

    /// <summary>
    /// Counts library materials matching the name; zero means no match.
    /// </summary>
    public static int ACWAPI_GetDuplicateMaterialCount(this IHostApi hostApi, string name)
    {
        var indices = hostApi.ACWAPI_GetLibraryMaterialIndices(name);

        return indices.Length;
    }

    public static LibraryMaterialIndex ACWAPI_FindMaterial(this IHostApi hostApi, string name)
    {
        var indices = hostApi.ACWAPI_GetLibraryMaterialIndices(name);

        // Exactly one match is required: zero matches and duplicate names both throw with
        // APIERR_BADNAME.
        return indices.Length == 1 ? indices[0] : throw new ArchicadInternalException(HostApiErrCode.APIERR_BADNAME);
    }
    
    public static ArchicadMaterialData ACWAPI_ReadMaterialData<T>(this IHostApi hostApi, T index, HostApi.MaterialFilterMethod? filter = null)
        where T : MaterialIndex
    {
        // Dispatches on the runtime type of the index; any other MaterialIndex subtype throws
        // ArgumentException before the host is called.
        var archicadMaterialData = index switch
        {
            LibraryMaterialIndex => hostApi.ACWAPI_ReadLibraryMaterialData((uint)index.Index, filter),
            ViewMaterialIndex => hostApi.ACWAPI_ReadViewMaterialData((uint)index.Index, filter),
            _ => throw new ArgumentException("Index type not supported.", nameof(index))
        };

        // The updater changes the texture objects inside the returned EltadorMaterialData in
        // place, so the caller receives the filled bytes without a new object.
        var updater = new EltadorTextureDataUpdater(archicadMaterialData.EltadorMaterialData, hostApi);
        updater.EnsureContentLoaded();
    
        return archicadMaterialData;
    }

    /// <summary>
    /// Fills in texture bytes for one EltadorMaterialData, using the host to load files whose
    /// content was not delivered with the material.
    /// </summary>
    private class EltadorTextureDataUpdater
    {
        private readonly EltadorMaterialData _eltadorMaterialData;
        private readonly IHostApi _hostApi;
    
        public EltadorTextureDataUpdater(
            EltadorMaterialData eltadorMaterialData,
            IHostApi hostApi)
        {
            _eltadorMaterialData = eltadorMaterialData;
            _hostApi = hostApi;
        }
        
        public void EnsureContentLoaded()
        {
            // Leaves the target untouched when there is no texture or the host returned no bytes,
            // so content that is already present is never cleared.
            void SetContent(ArchicadTexture? target, TextureData? source)
            {
                if (target is null)
                {
                    return;
                }

                if (source?.Content is null)
                {
                    return;
                }

                target.Content = source.Content;
            }

            if (_eltadorMaterialData is null)
            {
                return;
            }
            
            // One host request covers all four slots if any single slot is missing content; slots
            // that already had bytes are requested too and may be overwritten with what comes
            // back.
            if (
                IsTextureContentMissing(_eltadorMaterialData.DiffuseTexture)
                || IsTextureContentMissing(_eltadorMaterialData.BumpTexture)
                || IsTextureContentMissing(_eltadorMaterialData.RoughnessTexture)
                || IsTextureContentMissing(_eltadorMaterialData.MaskTexture)
            )
            {
                // Every slot gets a TextureData, even for an absent texture, in which case its
                // Path is null.
                EltadorMaterialTextureData containerData = new()
                {
                    Diffuse = new TextureData
                    {
                        Path = _eltadorMaterialData.DiffuseTexture?.Filepath
                    },
                    Bump = new TextureData
                    {
                        Path = _eltadorMaterialData.BumpTexture?.Filepath
                    },
                    Roughness = new TextureData
                    {
                        Path = _eltadorMaterialData.RoughnessTexture?.Filepath
                    },
                    Mask = new TextureData
                    {
                        Path = _eltadorMaterialData.MaskTexture?.Filepath
                    }
                };
                EltadorMaterialTextureData filledData = _hostApi.ACWAPI_ReadTextureDataContent(containerData);
                
                SetContent(_eltadorMaterialData.DiffuseTexture, filledData.Diffuse);
                SetContent(_eltadorMaterialData.BumpTexture, filledData.Bump);
                SetContent(_eltadorMaterialData.RoughnessTexture, filledData.Roughness);
                SetContent(_eltadorMaterialData.MaskTexture, filledData.Mask);
            }
        }
        
        /// <summary>
        /// Content counts as missing only when the texture exists, has no bytes and has a non-empty
        /// path; without a path there is nothing to load.
        /// </summary>
        private static bool IsTextureContentMissing(ArchicadTexture? texture)
        {
            if (texture is null)
            {
                return false;
            }
            
            if (texture.Content is not null)
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(texture.Filepath))
            {
                return false;
            }
            
            return true;
        }
    }
}

public static class LightParamsExtensions
{
    /// <summary>
    /// The left vector is normalized here because the cross product of two unit vectors has length
    /// sin(angle); for up and forward 60° apart it is about 0.866. Up and forward are not made
    /// perpendicular, so the matrix is orthonormal only when the inputs already are.
    /// </summary>
    public static dmat4 GetTransformationMatrix(this LightParams light) // left-handed matrix with forward vector as Z+
    {
        (dvec3 translation, dvec3 verticalAxis, dvec3 forward, dvec3 horizontalAxis) = GetLightTransformationVectors(light);

        dmat4 transformationMatrix = new(
            verticalAxis,                 // up is the X+ vector
            horizontalAxis.Normalized,    // normalized left is the Y+ vector
            forward,                      // forward is the Z+ vector
            translation);           // translation is in the 4th column
        
        return transformationMatrix;
    }

    /// <summary>
    /// Linear light rotation aligns the forward vector with Y+
    /// </summary>
    public static dmat4 GetLinearLightRotatedTransformationMatrix(this LightParams light) // left-handed matrix with forward vector as Y+
    {
        (dvec3 translation, dvec3 verticalAxis, dvec3 forward, dvec3 horizontalAxis) = GetLightTransformationVectors(light);
        
        // Uses the same vectors as GetTransformationMatrix, with the second and third columns
        // swapped.
        dmat4 transformationMatrix = new(
            verticalAxis,                 // up is the X+ vector
            forward,                      // forward is the Y+ vector
            horizontalAxis.Normalized,    // normalized left is the Z+ vector
            translation);           // translation is in the 4th column
        
        return transformationMatrix;
    }

    /// <summary>
    /// Returns translation, up, forward and left in that order; both callers deconstruct by
    /// position, so the order must stay. Left is returned unnormalized.
    /// </summary>
    private static (dvec3, dvec3, dvec3, dvec3) GetLightTransformationVectors(this LightParams light)
    {
        dvec3 translation = light.Pos.ToDvec3(); // location in world coordinates 
        
        dvec3 verticalAxis = light.Up.ToDvec3().Normalized; // normalized up vector 
        dvec3 forward = light.Dir.ToDvec3().Normalized; // normalized forward vector 
        // Left is up × forward.
        dvec3 horizontalAxis = dvec3.Cross(verticalAxis, forward); // left vector
        
        return (translation, verticalAxis, forward, horizontalAxis);
    }
}

public static class PointerHelper
{
    /// <summary>
    /// Copies count elements from native memory into a new managed array; the caller must guarantee
    /// count readable elements at ptr. A count of 0 gives an empty array, and a negative count
    /// throws when the array is created.
    /// </summary>
    public static unsafe T[] ToArray<T>(T* ptr, int count) where T: unmanaged 
    {
        T[] arr = new T[count];
        for (int i = 0; i < count; i++) 
        {
            arr[i] = ptr[i];
        }
        return arr;
    }
}

public static class StringUtils
{
    /// <summary>
    /// Cuts the text at the first NUL, e.g. "ab\0cd" gives "ab"; a span without a NUL is taken
    /// whole.
    /// </summary>
    public static string StringFromNullTerminatedSpan(ReadOnlySpan<char> span)
    {
        int terminatorIndex = span.IndexOf('\0');
        return terminatorIndex < 0
            ? new(span)
            : new(span[..terminatorIndex]);
    }
}

/// <summary>
/// Wraps a native UTF-16 string pointer without owning it; nothing here frees the memory.
/// </summary>
public readonly struct UniString
{
    private readonly IntPtr _str;
    
    public UniString(IntPtr str)
    {
        _str = str;
    }

    public string AsString()
    {
        // Reads up to the first null character. Marshal.PtrToStringUni gives null for a zero
        // pointer, and the null-forgiving operator passes that null through.
        return Marshal.PtrToStringUni(_str)!;
    }
}

public static class Vector3ParamsExtensions
{
    /// <summary>
    /// Component-wise copy into a double vector.
    /// </summary>
    public static dvec3 ToDvec3(this VertexParams vertexParams)
    {
        return new(vertexParams.X, vertexParams.Y, vertexParams.Z);
    }

    public static dvec3 ToDvec3(this VectorParams vectorParams)
    {
        return new(vectorParams.X, vectorParams.Y, vectorParams.Z);
    }
}

[Serializable]
public struct VectorParams
{
    public double X;
    public double Y;
    public double Z;

    /// <summary>
    /// Formats as "X/Y/Z" using the current culture's number format, e.g. "1/2.5/0".
    /// </summary>
    public override string ToString()
    {
        return $"{X}/{Y}/{Z}";
    }
}

[Serializable]
public struct VertexParams
{
    public double X;
    public double Y;
    public double Z;

    /// <summary>
    /// Same "X/Y/Z" format as VectorParams.
    /// </summary>
    public override string ToString()
    {
        return $"{X}/{Y}/{Z}";
    }
}
