namespace Eltador.Assets.Modification
{
	/// <summary>
	/// A change of the placed assets of a document (create, delete, transform, customize), executed
	/// by <see cref="IAssetModificator.ExecuteAssetOperationsAsync"/>.
	/// </summary>
	public interface IAssetOperation
	{
	}
}
