/*
 * Wraps a Revit Transaction and throws SafeTransactionException, with the transaction name,
 * whenever start, commit or roll-back reports an unexpected status. The transaction is started in
 * the constructor. Callers create the object in a using block, then call Commit or RollBack, and
 * Dispose releases the underlying Transaction.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.Localization;

namespace Eltador.Revit.Plugin
{
    public class SafeTransaction : IDisposable
    {
        #region Private

        public SafeTransaction(Document document, string name)
        {
            _name = name;
            _transaction = new Transaction(document, name);
            // Start reports failure through its return status rather than an exception, so the
            // status is checked explicitly here.
            TransactionStatus transactionStatus = _transaction.Start();
            if(transactionStatus != TransactionStatus.Started)
            {
                throw new SafeTransactionException($"Transaction '{_name}' could not be started.");
            }
        }

        private readonly Transaction _transaction;
        private readonly string _name;

        #endregion
        #region IDisposable

        public void Commit()
        {
            // Commit likewise returns a status, and any value other than Committed is turned into
            // an exception.
            TransactionStatus transactionStatus = _transaction.Commit();
            if (transactionStatus != TransactionStatus.Committed)
            {
                throw new SafeTransactionException($"Transaction '{_name}' could not be committed.");
            }
        }

        public void RollBack()
        {
            TransactionStatus transactionStatus = _transaction.RollBack();
            if (transactionStatus != TransactionStatus.RolledBack)
            {
                throw new SafeTransactionException($"Transaction '{_name}' could not be rolled back.");
            }
        }

        /// <summary>
        /// Releases the wrapped transaction. Commit or RollBack must be called before this to get a
        /// checked outcome.
        /// </summary>
        public void Dispose()
        {
            //have to dispose the transaction
            _transaction.Dispose();
        }

        #endregion
    }

    public class SafeTransactionException : Exception
    {
        public SafeTransactionException(string message) : base(message)
        {
        }
    }
}
