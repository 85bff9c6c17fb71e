/*
 * Wraps a Revit Transaction so that a failed start, commit or rollback becomes a
 * SafeTransactionException naming the transaction. The transaction starts in the constructor.
 * Callers then commit or roll back once and dispose, usually through a using block. Disposing
 * without either call leaves the outcome to Transaction.Dispose.
 */
using System;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin
{
    public class SafeTransaction : IDisposable
    {
        private readonly Transaction _transaction;
        private readonly string _name;

        public SafeTransaction(Document document, string name)
        {
            _name = name;

            _transaction = new Transaction(document, name);
            // Any status other than Started becomes an exception, so a constructed SafeTransaction
            // always wraps a started transaction.
            if (_transaction.Start() != TransactionStatus.Started)
            {
                throw new SafeTransactionException($"Transaction '{_name}' could not be started.");
            }
        }

        public void Commit()
        {
            if (_transaction.Commit() != TransactionStatus.Committed)
            {
                throw new SafeTransactionException($"Transaction '{_name}' could not be committed.");
            }
        }

        public void RollBack()
        {
            if (_transaction.RollBack() != TransactionStatus.RolledBack)
            {
                throw new SafeTransactionException($"Transaction '{_name}' could not be rolled back.");
            }
        }

        public void Dispose()
        {
            _transaction.Dispose();
        }
    }

    public class SafeTransactionException : Exception
    {
        public SafeTransactionException(string message) : base(message)
        {
        }
    }
}
