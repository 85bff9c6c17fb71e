/*
 * An IAssetModificator that supports nothing: reading the transformation capabilities or executing
 * operations throws NotSupportedException. The bootstrapper registers it without a singleton
 * lifetime.
 */
using System;
using System.Threading.Tasks;
using Eltador.Assets.Modification;
using Eltador.Cad.Assets;
using Eltador.Cad.Documents;

namespace Eltador.Host
{
    public class StandaloneAssetModificator : IAssetModificator
    {
        public TransformationCapabilities AssetTransformationCapabilities
        {
            get { throw new NotSupportedException(); }
        }

        public Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(ICadDocument document, IProgress<int> progress, params IAssetOperation[] operations)
        {
            throw new NotSupportedException();
        }
    }
}
