namespace MaterialConversion
{
	using System;
	using System.Reflection;

	/// <summary>
	/// Enables embedding DLLs as resources instead of deploying them where Revit can find them.
	/// </summary>
	internal class EmbeddedAssemblyLoader
	{
		#region Private Fields

		private static readonly Assembly _Instance;

		#endregion Private Fields

		#region Static Constructors

		/// <summary>
		/// Runs once, on first use of this type; the handlers are registered before the load so
		/// that the Assembly.Load below can be served by them.
		/// </summary>
		static EmbeddedAssemblyLoader()
		{
			AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			var assembly = Assembly.GetExecutingAssembly();
			var name = AssemblyName(assembly);
			// The name ends with '&', so this load goes through AssemblyResolve, which returns the
			// assembly built from the embedded resource of that name.
			_Instance = Assembly.Load(name);
		}

		#endregion Static Constructors

		#region Internal Methods

		/// <summary>
		/// Ensures that the resolve handlers are registered.
		/// </summary>
		internal static void Initialize()
		{
		}

		#endregion Internal Methods

		#region Private Methods

		/// <summary>
		/// Serves only requests whose name starts with this assembly's short name plus '&amp;';
		/// every other request gets null so other resolvers can answer it.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			var executingAssembly = Assembly.GetExecutingAssembly();
			var name = AssemblyName(executingAssembly);
			if (!args.Name.StartsWith(name))
				return null;

			var stream = executingAssembly.GetManifestResourceStream(name);
			// A single Read is trusted to fill the whole buffer; the cast to int limits the
			// resource to 2 GB.
			var block = new byte[(int)stream.Length];
			stream.Read(block, 0, block.Length);
			return Assembly.Load(block);
		}

		private static string AssemblyName(Assembly assembly)
		{
			var name = assembly.FullName;
			var idx = name.IndexOf(',');
			if (idx >= 0)
				name = name.Substring(0, idx);
			return name + '&';
		}

		/// <summary>
		/// Offers the embedded assembly when it holds the requested resource.
		/// </summary>
		/// <param name="sender"> The sender. </param>
		/// <param name="args"> The arguments. </param>
		/// <returns> The embedded assembly, or null. </returns>
		private static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
		{
			// Null while the static constructor is still loading the instance.
			if (_Instance == null)
				return null;

			foreach (var name in _Instance.GetManifestResourceNames())
			{
				if (name == args.Name)
					return _Instance;
			}

			return null;
		}

		#endregion Private Methods
	}
}
