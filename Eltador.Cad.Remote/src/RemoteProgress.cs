/*
 * Forwards IProgress<int>.Report across a remote boundary. Report writes the value under the
 * Progress_Report ID. The handler registered in Configure reads it back and reports it to the real
 * target.
 */
#pragma warning disable

using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteProgress : RemoteProxy<System.IProgress<int>>, System.IProgress<int>
    {
        /// <summary>
        /// Because the method is async void, callers cannot await the remote call or observe its
        /// exceptions. Report returns at the first await.
        /// </summary>
        public async void Report (int value)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Progress_Report)) {
                call.Request.Write (value);
                await call.CallAsync ();
            }
        }

        /// <summary>
        /// Calls the target synchronously and returns an already completed task, so no async state
        /// machine is needed.
        /// </summary>
        private static System.Threading.Tasks.Task OnReportAsync (System.IProgress<int> target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var value = request.ReadInt32 ();
            target.Report (value);
            return System.Threading.Tasks.Task.FromResult (0);
        }

        public static void Configure (IRemoteLogicConfigurator logic)
        {
            logic.DefineType<System.IProgress<int>, RemoteProgress>(false)
                .Factory ()
                .Method (MethodIds.Progress_Report, OnReportAsync);
        }
    }
}
