/*
 * Carries screenshot storage calls and screenshot requests across the remote boundary.
 * StoreScreenshotAsync writes the document reference, the view name and the source file name under
 * one method id, then waits for the call. OnStoreScreenshotAsync is bound to that id in Configure:
 * it reads the three values back in the same order and forwards them to the real implementation.
 * TakeScreenshotRequested is registered as a remote event, and its arguments are reduced to the
 * live viewport reference.
 */
using Eltador.Cad.RenderingSync;
using Eltador.Remote;
using System;
using System.Threading.Tasks;

namespace Eltador.Cad.Remote
{
    public class RemoteCadStoredRenderings : RemoteProxy<ICadStoredRenderings>, ICadStoredRenderings
    {
        public event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

        public async Task StoreScreenshotAsync(Documents.ICadDocument targetDocument, string viewName, string sourceFilename)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_StoredRenderings_StoreScreenshot);

            call.Request.WriteReference(targetDocument);
            call.Request.Write(viewName);
            call.Request.Write(sourceFilename);

            // The handler writes nothing back, so awaiting the reply only makes the caller wait
            // until the remote store has run.
            await call.CallAsync();
        }

        private static async Task OnStoreScreenshotAsync(
            ICadStoredRenderings target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            // Must read in the write order of StoreScreenshotAsync: document, then view name, then
            // file name.
            var document = await request.ReadReferenceAsync<Documents.ICadDocument>();
            var viewName = request.ReadString();
            var sourceFilename = request.ReadString();

            await target.StoreScreenshotAsync(document, viewName, sourceFilename);
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ICadStoredRenderings, RemoteCadStoredRenderings>()
                .Factory()
                .Method(MethodIds.Cad_StoredRenderings_StoreScreenshot, OnStoreScreenshotAsync)
                .Event(MethodIds.Cad_StoredRenderings_TakeScreenshotRequested,
                    (target, handler) => target.TakeScreenshotRequested += handler,
                    (target, handler) => target.TakeScreenshotRequested -= handler,
                    target => target.TakeScreenshotRequested,
                    (request, args) => request.WriteReference(args.LiveViewport),
                    async request =>
                    {
                        // The viewport is the only argument data that is serialized, so it is the
                        // only property rebuilt here.
                        var liveViewport = await request.ReadReferenceAsync<ILiveViewport>();

                        return new TakeScreenshotRequestEventArgs()
                        {
                            LiveViewport = liveViewport,
                        };
                    }
                )
                ;
        }
    }
}
