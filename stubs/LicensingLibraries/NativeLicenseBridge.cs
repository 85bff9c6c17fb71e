// Stands in for IntelliLock's native licence bridge (LicenseNative.NativeLicenseBridge), which the licensed
// exchangeable-material classes name as their LicenseProvider. It is not served: this stand-in grants no licence,
// verifies no signature, holds no key and reaches no server.
using System;
using System.ComponentModel;

namespace LicenseNative
{
    public class NativeLicenseBridge : LicenseProvider
    {
        public static readonly object SyncLock = new object();

        public static byte[] AesKey => throw new NotSupportedException("The licensing library is not available.");

        public static byte[] AesIV => throw new NotSupportedException("The licensing library is not available.");

        /// <summary>
        /// Refuses: <see cref="LicenseManager.Validate(Type)"/> throws a <see cref="LicenseException"/> for every type.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return null;
        }

        /// <summary>
        /// The bridge call the licence crypto makes; refuses (no result means an invalid signature, no data).
        /// </summary>
        public object H08koYjJmJ(object context, Type type, object instance, bool a, bool b, bool c, bool d,
            string e, string f, byte[] data, bool g, bool h, bool i)
        {
            return null;
        }

        public class WebServiceProxy
        {
            private readonly string _url;

            public WebServiceProxy(string url)
            {
                _url = url;
            }

            /// <summary>
            /// The licence server is not served: no answer comes back.
            /// </summary>
            public byte[] mb83Ohs2Yb(byte[] data)
            {
                return null;
            }
        }
    }
}
