using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace LicenseClient
{
    internal sealed class CredentialPair<TEmail, TPassword>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TEmail _email;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TPassword _password;

        [DebuggerHidden]
        public CredentialPair(TEmail email, TPassword password)
        {
            _email = email;
            _password = password;
        }

        public TEmail email => this._email;

        public TPassword password =>this._password;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            CredentialPair<TEmail, TPassword> _CredentialPair = value as CredentialPair<TEmail, TPassword>;
            if ((object) this != (object) _CredentialPair)
            {
                if (_CredentialPair != null && EqualityComparer<TEmail>.Default.Equals(this._email, _CredentialPair._email))
                    return EqualityComparer<TPassword>.Default.Equals(this._password, _CredentialPair._password);
                return false;
            }
            return true;
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(1311327517 * -1521134295) + EqualityComparer<TEmail>.Default.GetHashCode(this._email)) * -1521134295 + EqualityComparer<TPassword>.Default.GetHashCode(this._password);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider) null, StringTable.GetString(1), new object[2]
            {
            this._email?.ToString(),
            this._password?.ToString()
            });
        }
    }

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }

    [Tag]
    internal sealed class TagAttribute : Attribute
    {
        public TagAttribute()
        {
        }
    }

    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly _loaderLibraryAssembly;

        static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.ResolveResourceFromThisAssembly);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.ResolveAssemblyFilesFromThisAssembly);
            string name = EmbeddedAssemblyLoader.MakeSearchAssemblyQualifiedName(Assembly.GetExecutingAssembly());
            EmbeddedAssemblyLoader._loaderLibraryAssembly = Assembly.Load(name);
        }

        public EmbeddedAssemblyLoader()
        {
        }

        internal static void Prime()
        {
        }

        private static Assembly ResolveAssemblyFilesFromThisAssembly(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string assemblyQualifiedName = EmbeddedAssemblyLoader.MakeSearchAssemblyQualifiedName(executingAssembly);
            if (args.Name.StartsWith(assemblyQualifiedName))
            {
                Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(assemblyQualifiedName);
                byte[] data = ResourceDecoder.Decode(97L, manifestResourceStream);
                return Assembly.Load(data);
            }
            return (Assembly) null;
        }

        private static string MakeSearchAssemblyQualifiedName(Assembly sourceAssembly)
        {
            string str = sourceAssembly.FullName;
            int startIndex = str.IndexOf(',');
            if (startIndex >= 0)
                str = str.Substring(0, startIndex);
            return str + '&';
        }

        private static Assembly ResolveResourceFromThisAssembly(object sender, ResolveEventArgs args)
        {
            if (EmbeddedAssemblyLoader._loaderLibraryAssembly == (Assembly) null)
                return (Assembly) null;
            foreach (string manifestResourceName in EmbeddedAssemblyLoader._loaderLibraryAssembly.GetManifestResourceNames())
            {
                if (manifestResourceName == args.Name)
                    return EmbeddedAssemblyLoader._loaderLibraryAssembly;
            }
            return (Assembly) null;
        }
    }

    [Tag]
    internal sealed class AccessorTagAttribute : Attribute
    {
        public AccessorTagAttribute()
        {
        }
    }
}
