/*
 * Pairs a Guid with an upload URL string.
 */
using System;

namespace Eltador.WebStandalone {
    public class UploadPackageTarget {
        public Guid Id { get; set; }
        public string UploadUrl { get; set; }
    }
}
