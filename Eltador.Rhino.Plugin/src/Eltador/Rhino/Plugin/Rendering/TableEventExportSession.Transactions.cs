using System;
using Rhino;

namespace Eltador.Rhino.Plugin.Rendering
{
    public partial class TableEventExportSession
    {
        /// <summary>
        /// The id space of the flat worlds handed out for this session's worlds, so their diffs match.
        /// </summary>
        public Eltador.Cad.FlatWorld.FlatWorldContext FlatWorldContext { get; } = new();

        /// <summary>
        /// The open transaction, or a new one. Outside an aggregation context a new transaction is
        /// applied on Rhino's next idle, so the events of one Rhino operation arrive as one diff.
        /// </summary>
        private RhinoTransaction GetTransaction()
        {
            if (_currentTransaction == null)
            {
                _currentTransaction = new RhinoTransaction(_rhinoDoc);
                if (_aggregationContext == null)
                {
                    RhinoApp.Idle += OnIdleApplyTransaction;
                }
            }

            return _currentTransaction;
        }

        /// <summary>
        /// One-shot idle handler: applies the collected changes and raises the world diff, unless an
        /// aggregation context took the transaction over meanwhile.
        /// </summary>
        private void OnIdleApplyTransaction(object sender, EventArgs e)
        {
            RhinoApp.Idle -= OnIdleApplyTransaction;
            if (_aggregationContext != null || _currentTransaction == null)
            {
                return;
            }

            ExecuteTransaction(_currentTransaction);
            ExportedWorldDiffUpdate?.Invoke(this, _currentWorld);
        }
    }
}
