using Eltador.WorldExport;

namespace Eltador.Assets.Modification
{
	/// <summary>
	/// Defines an interface for an operation holding an <see cref="EntityPath"/>.
	/// </summary>
	public interface IEntityPathOperation : IAssetOperation
	{
		/// <summary>
		/// Gets a reference to the operation's <see cref="EntityPath"/> instance.
		/// </summary>
		EntityPath EntityPath { get; }
	}
}
