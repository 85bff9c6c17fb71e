/*
 * Wraps a Revit Transaction so that a failed start, commit or rollback throws
 * RevitTransactionException instead of returning a status the caller must check. The constructor
 * starts the transaction at once, so callers create the scope, make changes, then call Commit or
 * Rollback before Dispose. The transaction name is kept only to build each error message.
 */
namespace MaterialConversion
{
  using System;
  using Autodesk.Revit.DB;
  
  public class TransactionScope : IDisposable
  {
    private readonly Transaction _Underlying;
    private readonly string      _Name;

    public TransactionScope (Document document, string name)
    {
      _Name       = name;
      _Underlying = new Transaction(document, name);
      if (_Underlying.Start() != TransactionStatus.Started)
        throw new RevitTransactionException(StringResources.ReadString(2952) + _Name + StringResources.ReadString(3085));
    }

    public void Commit ()
    {
      if (_Underlying.Commit() != TransactionStatus.Committed)
        throw new RevitTransactionException(StringResources.ReadString(2952) + _Name + StringResources.ReadString(2979));
    }

    public void Rollback ()
    {
      if (_Underlying.RollBack() != TransactionStatus.RolledBack)
        throw new RevitTransactionException(StringResources.ReadString(2952) + _Name + StringResources.ReadString(3030));
    }

    public void Dispose () => _Underlying.Dispose();
  }

  public class RevitTransactionException : Exception
  {
    public RevitTransactionException (string message) : base(message) {}
  }
}
