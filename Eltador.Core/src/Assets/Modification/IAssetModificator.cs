using Eltador.Cad.Assets;
using Eltador.Cad.Documents;

using System;
using System.Threading.Tasks;

namespace Eltador.Assets.Modification
{
	/// <summary>
	/// Modifies an ICadDocument by means of executing a given AssetOperation.
	/// </summary>
	public interface IAssetModificator
	{
		/// <summary>
		/// Gets the operations that this modificator is capable of executing.
		/// </summary>
		TransformationCapabilities AssetTransformationCapabilities { get; }

		/// <summary>
		/// Executes the given operation asynchronously on the given document.
		/// </summary>
		/// <param name="document">The document to modify.</param>
		/// <param name="progress">An (optional) progress instance that allows to supervise the lengthy operation progress.</param>
		/// <param name="operations">The set of operations to be executed.</param>
		Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(ICadDocument document, IProgress<int> progress, params IAssetOperation[] operations);
	}
}
