/*
 * Identifies a piece of site-model metadata by a numeric Id together with a SiteModelMetaDataType.
 * Two keys are equal only when both parts match.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Eltador.SiteModels {

    [Serializable]
    public struct SiteModelMetaDataKey {
        private long _id;
        /// <summary>
        /// Chaining to this() zero-initializes the struct first, which is needed before the
        /// auto-property Type can be assigned inside a struct constructor.
        /// </summary>
        public SiteModelMetaDataKey(long id, SiteModelMetaDataType type) : this() {
            Id = id;
            Type = type;
        }

        public long Id {
            [DebuggerStepThrough]
            get { return _id; }
            set { _id = value; }
        }

        public SiteModelMetaDataType Type {
            [DebuggerStepThrough]
            get;
            set;
        }

        [DebuggerStepThrough]
        public override bool Equals(object obj) {
            // A null or a boxed value of another type gives false. Otherwise the boxed key is
            // unboxed and compared with operator ==.
            return obj is SiteModelMetaDataKey && this == (SiteModelMetaDataKey)obj;
        }

        [Pure, DebuggerStepThrough]
        public bool Equals(SiteModelMetaDataKey other) {
            return this == other;
        }

        [Pure, DebuggerStepThrough]
        public override int GetHashCode() {
            // Only Id is hashed. Equal keys always share an Id, so equality still implies equal
            // hashes, and keys that differ only in Type fall into the same hash bucket.
            return Id.GetHashCode();
        }

        [Pure, DebuggerStepThrough]
        public static bool operator ==(SiteModelMetaDataKey left, SiteModelMetaDataKey right) {
            return left.Id == right.Id && left.Type == right.Type;
        }

        [Pure, DebuggerStepThrough]
        public static bool operator !=(SiteModelMetaDataKey left, SiteModelMetaDataKey right) {
            return !(left == right);
        }
    }
}
