/*
 * Loads an assembly and resources that ship inside this assembly's manifest resources. The static
 * constructor hooks the AppDomain resource and assembly resolve events, then loads the assembly
 * named by the executing assembly's simple name plus '&'. That load reaches OnAssemblyResolve,
 * which decodes the embedded stream and loads it from bytes. Initialize is empty; calling it only
 * forces the static constructor to run. Afterwards OnResourceResolve answers resource requests
 * with the loaded assembly when it lists the requested name.
 */
using System;
using System.IO;
using System.Reflection;
namespace ClippingPlanes
{
  internal class EmbeddedAssemblyLoader
  {
    static readonly Assembly resourceAssembly;
    
    
    static EmbeddedAssemblyLoader()
    {
      // Both handlers must be attached before the Assembly.Load below, which depends on
      // OnAssemblyResolve.
      AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      string resourceName = GetResourceName(executingAssembly);
      resourceAssembly = Assembly.Load(resourceName);
    }
    
    
    internal static void Initialize()
    {}
    
    
    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      string resourceName = GetResourceName(executingAssembly);
      // StartsWith is used because args.Name carries the full display name after the simple name.
      if (args.Name.StartsWith(resourceName))
      {
        Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
        byte[] data = ResourceDecoder.DecodeWithFallback(97L, stream);
        return Assembly.Load(data);
      }
      return null;
    }
    
    
    private static string GetResourceName(Assembly assembly)
    {
      string name = assembly.FullName;
      int separator = name.IndexOf(',');
      if (separator >= 0)
      {
        name = name.Substring(0, separator);
      }
      // For example "Name, Version=…" yields "Name&".
      return string.Concat(name, '&');
    }
    
    
    private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
    {
      if (resourceAssembly != null)
      {
        foreach (string name in resourceAssembly.GetManifestResourceNames())
        {
          if (name == args.Name)
          {
            return resourceAssembly;
          }
        }
        return null;
      }
      // Reached only when resourceAssembly is null, so it returns null.
      return resourceAssembly;
    }
  }
}
