/*
 * Parses a glTF JSON stream into the glTFLoader schema model after copying it into a rewindable
 * memory buffer. The static constructor hooks assembly resolution so any request for
 * Newtonsoft.Json gets the copy already loaded.
 */
namespace Eltador.AssetEditing.Gltf
{
  using System;
  using System.IO;
  using System.Reflection;
  using glTFLoader;
  using glTFLoader.Schema;
  using Newtonsoft.Json;

  public static class GltfLoader
  {
    static GltfLoader()
    {
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
    }

    public static Gltf Load(Stream gltfStream)
    {
      using (var ms = new MemoryStream())
      {
        gltfStream.CopyTo(ms);
        // CopyTo leaves the position at the end; without rewinding the loader would read no data.
        ms.Seek(0, SeekOrigin.Begin);
        return Interface.LoadModel(ms);
      }
    }

    private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      var assemblyName = new AssemblyName(args.Name);
      // Other assembly names return null, leaving resolution to the runtime.
      if (assemblyName.Name == "Newtonsoft.Json")
      {
        return typeof( JsonConvert ).Assembly;
      }

      return null;
    }
  }
}
