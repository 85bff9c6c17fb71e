/*
 * Fetches the table of RPC mappings from the native renderer and turns it into a dictionary keyed
 * by GUID string. The native side returns a count and three arrays of string pointers. Each array
 * is copied into managed memory and every string is read, then each string and each array is
 * released with FreeCoTaskMem. A successful call that returns no mappings logs a warning.
 */
namespace Eltador.RendererApi
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal class EltadorRpcApi : IEltadorRpcApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;
        private readonly IRendererLogger _logger;

        public EltadorRpcApi(IEltadorApiHandle eltadorHandle, IRendererLogger logger)
        {
            _eltadorHandle = eltadorHandle;
            _logger = logger;
        }

        public EltadorResult GetRpcMappings(out Dictionary<string, RpcApiMapping> mappings)
        {
            // The native call returns the mapping count plus three pointers, each pointing to an
            // array of numberOfMappings string pointers.
            var r = _eltadorHandle.Api.Eltador_GetRpcMappings(_eltadorHandle.Instance,
                out var numberOfMappings, out var ptrsGuids,
                out var ptrCategories, out var ptrNames);
            _eltadorHandle.HandleResult(r, nameof(GetRpcMappings));

            // The capacity is preset to the returned count. On a zero count the caller receives an
            // empty dictionary rather than null.
            mappings = new Dictionary<string, RpcApiMapping>((int)numberOfMappings);

            if (numberOfMappings > 0)
            {
                var guids = new IntPtr[numberOfMappings];
                var categories = new IntPtr[numberOfMappings];
                var names = new IntPtr[numberOfMappings];

                // Copying each pointer array into an IntPtr[] allows the individual string
                // pointers to be read and freed one by one.
                Marshal.Copy(ptrsGuids, guids, 0, (int)numberOfMappings);
                Marshal.Copy(ptrCategories, categories, 0, (int)numberOfMappings);
                Marshal.Copy(ptrNames, names, 0, (int)numberOfMappings);
           
                for (int i = 0; i < numberOfMappings; i++)
                {
                    // GUIDs are read as ANSI strings, while categories and names are read as
                    // UTF-16, so the native side must encode them that way.
                    var guidString = Marshal.PtrToStringAnsi(guids[i]);
                    var categoryString = Marshal.PtrToStringUni(categories[i]);
                    var nameString = Marshal.PtrToStringUni(names[i]);
                    // Dictionary.Add throws ArgumentException if two mappings share the same GUID
                    // string.
                    mappings.Add(guidString, new RpcApiMapping
                    {
                        Guid = guidString,
                        Category = categoryString,
                        Name = nameString,
                    });
           
                    // Each string is freed right after it has been copied into a managed string;
                    // the outer arrays are freed after the loop.
                    Marshal.FreeCoTaskMem(guids[i]);
                    Marshal.FreeCoTaskMem(categories[i]);
                    Marshal.FreeCoTaskMem(names[i]);
                }

                Marshal.FreeCoTaskMem(ptrsGuids);
                Marshal.FreeCoTaskMem(ptrCategories);
                Marshal.FreeCoTaskMem(ptrNames);
            }
            else if (r == EltadorResult.OK)
            {
                // The warning is only logged when the call reported OK with zero mappings; a
                // failed call that returns nothing stays silent here.
                _logger.Log(RendererLogLevel.WARNING, "Did not get any RPC-mappings.");
            }

            return r;
        }
    }
}
