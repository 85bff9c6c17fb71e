/*
 * Supplies a BimDataSource that reports itself available but never resolves or relates anything.
 * Both Try methods return false with null or default outputs, and GetRelated returns no elements.
 */
namespace MaterialConversion
{
    public class EmptyBimDataSource : BimDataSource
    {
        public bool IsAvailable
        {
            get { return true; }
        }

        public bool TryGetRelated(BimItem item, DocumentId document, out BimRelation related)
        {
            related = null;
            return false;
        }

        public bool TryResolve(IValue value, out BimItem item)
        {
            item = default(BimItem);
            return false;
        }

        public BimElement[] GetRelated(BimItem item, DocumentId document)
        {
            // A new zero-length array on each call, so callers can loop over it without a null
            // check.
            return new BimElement[0];
        }
    }
}
