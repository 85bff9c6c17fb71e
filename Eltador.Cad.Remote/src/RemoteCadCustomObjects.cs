/*
 * Passes custom-object operations and events between two processes. Each public async method
 * writes its arguments into a call identified by a method id and awaits the other side. There, the
 * matching static On handler reads the same values in the same order and calls the real target.
 * Configure links those handlers to their method ids and registers three events, each with add and
 * remove accessors and, for two of them, serializers for their arguments. Because the request is
 * read in sequence, the order of writes in each proxy method must match the order of reads in its
 * handler.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class RemoteCadCustomObjects : RemoteProxy<ICadCustomObjects>, ICadCustomObjects
{
    /// <summary>
    /// Configure registers this event without a serializer or deserializer, unlike the other two
    /// events.
    /// </summary>
    public event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;

    public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;

    public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

    public async Task PlaceNewObjectAsync(CustomObject data)
    {
        using IRemoteCall call = InitializeMethodCall(MethodIds.Cad_CustomObjects_PlaceNewObject);
        // The custom object is the only payload, and OnPlaceNewObjectAsync reads it back with
        // ReadCustomObject.
        call.Request.Write(data);
        // The using declaration disposes the call only after this await has finished.
        await call.CallAsync();
    }

    /// <summary>
    /// The response writer stays empty because the target method returns only a Task with no value.
    /// </summary>
    private static async Task OnPlaceNewObjectAsync(ICadCustomObjects target,
                                                    RemoteBinaryReader request,
                                                    RemoteBinaryWriter response)
    {
        // This reads the single value that PlaceNewObjectAsync wrote, so the two methods must
        // change together.
        CustomObject data = request.ReadCustomObject();
        await target.PlaceNewObjectAsync(data: data);
    }

    public async Task SetPreviewOfSelectedObjectAsync(CustomObject data)
    {
        using IRemoteCall call = InitializeMethodCall(MethodIds.Cad_CustomObjects_SetPreviewOfSelectedObject);
        call.Request.Write(data);
        await call.CallAsync();
    }

    private static async Task OnSetPreviewOfSelectedObjectAsync(ICadCustomObjects target,
                                                                RemoteBinaryReader request,
                                                                RemoteBinaryWriter response)
    {
        CustomObject data = request.ReadCustomObject();
        await target.SetPreviewOfSelectedObjectAsync(data: data);
    }

    public async Task WriteSelectedObjectAsync(CustomObject data)
    {
        using IRemoteCall call = InitializeMethodCall(MethodIds.Cad_CustomObjects_WriteSelectedObject);
        call.Request.Write(data);
        await call.CallAsync();
    }

    private static async Task OnWriteSelectedObjectAsync(ICadCustomObjects target,
                                                         RemoteBinaryReader request,
                                                         RemoteBinaryWriter response)
    {
        CustomObject data = request.ReadCustomObject();
        await target.WriteSelectedObjectAsync(data: data);
    }

    public async Task EnterEditToolAsync()
    {
        using IRemoteCall call = InitializeMethodCall(MethodIds.Cad_CustomObjects_EnterEditTool);
        // No arguments are written, so OnEnterEditToolAsync reads nothing before it calls the
        // target.
        await call.CallAsync();
    }

    private static async Task OnEnterEditToolAsync(ICadCustomObjects target,
                                                   RemoteBinaryReader request,
                                                   RemoteBinaryWriter response)
    {
        await target.EnterEditToolAsync();
    }

    public async Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document,
                                                              string nativeObjectId,
                                                              string filepath)
    {
        using IRemoteCall call = InitializeMethodCall(MethodIds.Cad_CustomObjects_SaveNativeObjectAsExternalDocument);
        // The document is sent as a reference rather than as its property values. The handler
        // turns it back into an ICadDocument with ReadReferenceAsync.
        call.Request.WriteReference(document);
        call.Request.Write(nativeObjectId);
        call.Request.Write(filepath);
        // The two strings follow the reference in the order that the handler reads them: object id
        // first, then file path.
        await call.CallAsync();
    }

    private static async Task OnSaveNativeObjectAsExternalDocumentAsync(ICadCustomObjects target,
                                                                        RemoteBinaryReader request,
                                                                        RemoteBinaryWriter response)
    {
        // The reference must be read first because it was written first. It is the only read that
        // needs an await, which is why this handler awaits before reading the strings.
        var document = await request.ReadReferenceAsync<ICadDocument>();
        string nativeObjectId = request.ReadString();
        string filepath = request.ReadString();
        await target.SaveNativeObjectAsExternalDocumentAsync(document: document,
                                                             nativeObjectId: nativeObjectId,
                                                             filepath: filepath);
    }

    public static void Configure(IRemoteLogicConfigurator logic)
    {
        // Each Method entry links a method id to the handler that runs when one of the proxy
        // methods above is called. The same ids are passed to InitializeMethodCall, so renaming or
        // reusing an id must be done in both places.
        logic.DefineType<ICadCustomObjects, RemoteCadCustomObjects>()
             .Factory()
             // ICadCustomObjects
             .Method(MethodIds.Cad_CustomObjects_PlaceNewObject, OnPlaceNewObjectAsync)
             .Method(MethodIds.Cad_CustomObjects_SetPreviewOfSelectedObject, OnSetPreviewOfSelectedObjectAsync)
             .Method(MethodIds.Cad_CustomObjects_WriteSelectedObject, OnWriteSelectedObjectAsync)
             .Method(MethodIds.Cad_CustomObjects_EnterEditTool, OnEnterEditToolAsync)
             .Method(MethodIds.Cad_CustomObjects_SaveNativeObjectAsExternalDocument, OnSaveNativeObjectAsExternalDocumentAsync)
             .Event(eventInvocationMethodId: MethodIds.Cad_CustomObjects_OpenCustomObjectsDialogRequested,
                    (target, handler) => target.OpenCustomObjectsDialogRequested += handler,
                    (target, handler) => target.OpenCustomObjectsDialogRequested -= handler,
                    sender => sender.OpenCustomObjectsDialogRequested)
             .Event(eventInvocationMethodId: MethodIds.Cad_CustomObjects_SelectedObjectChanged,
                    (target, handler) => target.SelectedObjectChanged += handler,
                    (target, handler) => target.SelectedObjectChanged -= handler,
                    sender => sender.SelectedObjectChanged,
                    serializer: (request, args) =>
                    {
                         // The serializer writes the object data and then the flag, and the
                         // deserializer below must read them in that order.
                         request.Write(args.CustomObjectData);
                         request.Write(args.CanActivateEditTool);
                     },
                    deserializer: request =>
                    {
                         CustomObject data = request.ReadCustomObject();
                         bool canActivate = request.ReadBoolean();
                         // Task.FromResult is used because both reads are synchronous and nothing
                         // here needs an await.
                         return Task.FromResult(new SelectedObjectChangedEventArgs
                         {
                             CustomObjectData = data,
                             CanActivateEditTool = canActivate
                         });
                     })
             .Event(eventInvocationMethodId: MethodIds.Cad_CustomObjects_SaveNativeObjectAsExternalDocumentRequested,
                    (target, handler) => target.SaveNativeObjectAsExternalDocumentRequested += handler,
                    (target, handler) => target.SaveNativeObjectAsExternalDocumentRequested -= handler,
                    sender => sender.SaveNativeObjectAsExternalDocumentRequested,
                    serializer: (request, args) =>
                    {
                        // The document travels as a reference, as it does in
                        // SaveNativeObjectAsExternalDocumentAsync, followed by two strings.
                        request.WriteReference(args.Document);
                        request.Write(args.NativeObjectId);
                        request.Write(args.NameHint);
                    },
                    deserializer: async request =>
                    {
                        // The deserializer is async only because reading the document reference
                        // has to be awaited. The reads follow the writes in the serializer above:
                        // reference, id, then name hint.
                        var document = await request.ReadReferenceAsync<ICadDocument>();
                        string nativeObjectId = request.ReadString();
                        string nameHint = request.ReadString();
                        return new SaveNativeObjectAsExternalDocumentRequestEventArgs
                        {
                            Document = document,
                            NativeObjectId = nativeObjectId,
                            NameHint = nameHint
                        };
                    });
    }
}
