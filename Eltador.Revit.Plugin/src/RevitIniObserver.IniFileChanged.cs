using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin
{
    public partial class RevitIniObserver
    {
        /// <summary>
        /// Revit writes its ini several times in a row and each write can raise more than one change event, so
        /// every event waits 250 ms and only the last one of a burst raises <see cref="IniChanged"/>
        /// (async void: RaiseIniChanged catches what a subscriber throws).
        /// </summary>
        private async void IniFileChanged(object sender, FileSystemEventArgs e)
        {
            Interlocked.Increment(ref _pendingChangeEvents);
            await Task.Delay(TimeSpan.FromMilliseconds(250));
            if (Interlocked.Decrement(ref _pendingChangeEvents) == 0)
                RaiseIniChanged(e.FullPath);
        }
    }
}
