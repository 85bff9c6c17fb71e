/*
 * Wraps a Revit Transaction that starts in the constructor. Any Start, Commit or RollBack status
 * other than the expected one becomes a PluginException that names the transaction. Dispose
 * releases the wrapped transaction whether or not Commit or Rollback was called, so the class
 * suits a using block.
 */
using Autodesk.Revit.DB;

namespace App
{
    public class RevitTransaction : System.IDisposable
    {
        private readonly Transaction _transaction;
        private readonly string _name;

        public RevitTransaction(Document document, string name)
        {
            _name = name;
            _transaction = new Transaction(document, name);
            // If Start does not report Started, the constructor throws and the caller never
            // receives a wrapper.
            if (_transaction.Start() != TransactionStatus.Started)
            {
                throw new PluginException(string.Format(EmbeddedStrings.GetString(3450), _name));
            }
        }

        public void Commit()
        {
            if (_transaction.Commit() != TransactionStatus.Committed)
            {
                throw new PluginException(string.Format(EmbeddedStrings.GetString(3280), _name));
            }
        }

        public void Rollback()
        {
            if (_transaction.RollBack() != TransactionStatus.RolledBack)
            {
                throw new PluginException(string.Format(EmbeddedStrings.GetString(3363), _name));
            }
        }

        public void Dispose()
        {
            _transaction.Dispose();
        }
    }
}
