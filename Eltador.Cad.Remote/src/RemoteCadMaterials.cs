/*
 * Implements ICadMaterials as a proxy that forwards each call across a remote channel, and also
 * holds the static handlers that serve those calls on the other side. Each client method opens a
 * call under a method id, writes its arguments in a fixed order, awaits the call and reads the
 * result back. The matching On handler reads the arguments in that same order, invokes the real
 * implementation and writes the result. Configure ties both halves together: a factory sends the
 * two init-only properties once, handlers are registered under the same ids, and event bridges
 * relay the six events, with MaterialChanged also refreshing cached material state.
 */
namespace Eltador.Cad.Remote;

using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Remote;
using System;
using System.Threading.Tasks;


/// <summary>
/// Defines a remote implementation of the <see cref="ICadMaterials" /> interface.
/// </summary>
public class RemoteCadMaterials : RemoteProxy<ICadMaterials>, ICadMaterials
{
    /// <inheritdoc />
    public bool AreMaterialEventsSupported { get; init; }
    /// <inheritdoc />
    public TextureTransformationUnit TextureTransformationUnit { get; init; }

    /// <inheritdoc />
    public async Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document)
    {
        // With using var, the call is disposed only when the method returns, so the response below
        // is still read from a live call.
        using var call = InitializeMethodCall(MethodIds.Cad_Materials_GetAllMaterials);
        // The document goes over as a reference rather than as content, and OnGetAllMaterialsAsync
        // reads it back with ReadReferenceAsync.
        call.Request.WriteReference(document);
        var response = await call.CallAsync();
        // Pairs with WriteReferences in the handler, so the serving side's material array comes
        // back as an array of material references.
        return await response.ReadReferencesAsync<ICadMaterial>();
    }

    /// <summary>
    /// Runs on the serving side; its reads must mirror the client's writes one for one, or later
    /// values are decoded from the wrong bytes.
    /// </summary>
    private static async Task OnGetAllMaterialsAsync(ICadMaterials target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var document = await request.ReadReferenceAsync<ICadDocument>();
        var result = await target.GetAllMaterialsAsync(document);
        response.WriteReferences(result);
    }

    /// <inheritdoc />
    public async Task<(ICadMaterial Material, MaterialImportResult Result)> ImportMaterialAsync(ICadDocument document, String name, Material material)
    {
        // Request layout is document reference, then name, then material; OnImportMaterialAsync
        // reads these three in the same order.
        using var call = InitializeMethodCall(MethodIds.Cad_Materials_ImportMaterial);
        call.Request.WriteReference(document);
        call.Request.Write(name);
        call.Request.Write(material);
        var response = await call.CallAsync();
        // The response carries the material reference first and the result code second, matching
        // the write order in OnImportMaterialAsync.
        var ImportedMaterial = await response.ReadReferenceAsync<ICadMaterial>();
        // The enum travels as an Int32 and is cast back, so an enum member whose value is 2
        // arrives as 2 and maps to the same member.
        var ImportResult = (MaterialImportResult)response.ReadInt32();
        return (ImportedMaterial, ImportResult);
    }

    private static async Task OnImportMaterialAsync(ICadMaterials target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var document = await request.ReadReferenceAsync<ICadDocument>();
        var name = request.ReadString();
        // The material is written with Write(material) on the client and read with the matching
        // ReadMaterialAsync here.
        var material = await request.ReadMaterialAsync();
        var result = await target.ImportMaterialAsync(document, name, material);
        response.WriteReference(result.Material);
        // The result enum is narrowed to Int32 to match the ReadInt32 on the client.
        response.Write((Int32)result.Result);
    }

    /// <inheritdoc />
    public async Task<String> SanitizeMaterialNameAsync(String materialName)
    {
        using var call = InitializeMethodCall(MethodIds.Cad_Materials_SanitizeMaterialName);
        call.Request.Write(materialName);
        var response = await call.CallAsync();
        // The string carries no references, so it is read synchronously.
        return response.ReadString();
    }

    private static async Task OnSanitizeMaterialNameAsync(ICadMaterials target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var materialName = request.ReadString();
        var sanitizedMaterialName = await target.SanitizeMaterialNameAsync(materialName);
        response.Write(sanitizedMaterialName);
    }

    /// <inheritdoc />
    public async Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, String materialName)
    {
        using var call = InitializeMethodCall(MethodIds.Cad_Materials_ValidateMaterialName);
        call.Request.WriteReference(document);
        call.Request.Write(materialName);
        var response = await call.CallAsync();
        // The validation result uses a dedicated reader that pairs with the Write(result) overload
        // in OnValidateMaterialNameAsync.
        return response.ReadMaterialNameValidationResult();
    }

    private static async Task OnValidateMaterialNameAsync(ICadMaterials target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var document = await request.ReadReferenceAsync<ICadDocument>();
        var materialName = request.ReadString();
        var result = await target.ValidateMaterialNameAsync(document, materialName);
        response.Write(result);
    }

    /// <inheritdoc />
    public async Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material)
    {
        using var call = InitializeMethodCall(MethodIds.Cad_Materials_GetAppearanceGroup);
        call.Request.WriteReference(material);
        var response = await call.CallAsync();
        return await response.ReadReferencesAsync<ICadMaterial>();
    }

    private static async Task OnGetAppearanceGroupAsync(ICadMaterials target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var material = await request.ReadReferenceAsync<ICadMaterial>();
        var result = await target.GetAppearanceGroupAsync(material);
        response.WriteReferences(result);
    }

    /// <inheritdoc />
    public async Task SelectMaterialAsync(ICadMaterial material)
    {
        // The request carries only the material reference, and no value comes back.
        using var call = InitializeMethodCall(MethodIds.Cad_Materials_SelectMaterial);
        call.Request.WriteReference(material);
        // Awaited even without a result, so the returned task completes only after the remote call
        // does.
        await call.CallAsync();
    }

    /// <summary>
    /// Writes nothing to the response, which matches the client ignoring the response.
    /// </summary>
    private static async Task OnSelectMaterialAsync(ICadMaterials target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var material = await request.ReadReferenceAsync<ICadMaterial>();
        await target.SelectMaterialAsync(material);
    }

    /// <inheritdoc />
    public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
    /// <inheritdoc />
    public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
    /// <inheritdoc />
    public event EventHandler<MaterialChangedEventArgs> MaterialChanged;
    /// <inheritdoc />
    public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
    /// <inheritdoc />
    public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;
    /// <inheritdoc />
    public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

    /// <summary>
    /// Configures the specified remote logic configurator to use this class.
    /// </summary>
    /// <param name="logic">The remote logic configuration to be configured.</param>
    public static void Configure(IRemoteLogicConfigurator logic)
    {
        // Registers the proxy type with the configurator. The factory id, method ids and event ids
        // used below must be the same ones the client methods pass to InitializeMethodCall.
        logic.DefineType<ICadMaterials, RemoteCadMaterials>()
            .Factory(
                MethodIds.Cad_Materials_Initialize,
                (response, target) =>
                {
                    // Runs on the serving side when a proxy is created. It writes the bool first
                    // and the unit second, and the reader below must follow that order.
                    response.Write(target.AreMaterialEventsSupported);
                    response.Write((Int32)target.TextureTransformationUnit);
                },
                response =>
                {
                    // Runs on the proxy side and reads the two values in the order they were
                    // written, before the init-only properties are set.
                    var areMaterialEventsSupported = response.ReadBoolean();
                    var textureTransformationUnit = (TextureTransformationUnit)response.ReadInt32();
                    var result = new RemoteCadMaterials
                    {
                        AreMaterialEventsSupported = areMaterialEventsSupported,
                        TextureTransformationUnit = textureTransformationUnit,
                    };
                    // Nothing here needs awaiting, so an already completed task is returned.
                    return Task.FromResult(result);
                }
            )
            .Method(MethodIds.Cad_Materials_GetAllMaterials, OnGetAllMaterialsAsync)
            .Method(MethodIds.Cad_Materials_ImportMaterial, OnImportMaterialAsync)
            .Method(MethodIds.Cad_Materials_SanitizeMaterialName, OnSanitizeMaterialNameAsync)
            .Method(MethodIds.Cad_Materials_ValidateMaterialName, OnValidateMaterialNameAsync)
            .Method(MethodIds.Cad_Materials_GetAppearanceGroup, OnGetAppearanceGroupAsync)
            .Method(MethodIds.Cad_Materials_SelectMaterial, OnSelectMaterialAsync)
            .Event<MaterialAddedEventArgs>(MethodIds.Cad_Materials_MaterialAdded,
                (target, handler) => target.MaterialAdded += handler,
                (target, handler) => target.MaterialAdded -= handler,
                target => target.MaterialAdded,
                (request, args) =>
                {
                    // Only the material reference is sent. The receiving side rebuilds the event
                    // arguments from it.
                    request.WriteReference(args.Material);
                },
                async request =>
                {
                    // Resolves the reference into the proxy-side material object that the rebuilt
                    // event arguments carry.
                    var material = await request.ReadReferenceAsync<ICadMaterial>();
                    return new MaterialAddedEventArgs
                    {
                        Material = material,
                    };
                }
            )
            .Event<MaterialRemovedEventArgs>(MethodIds.Cad_Materials_MaterialRemoved,
                (target, handler) => target.MaterialRemoved += handler,
                (target, handler) => target.MaterialRemoved -= handler,
                target => target.MaterialRemoved,
                (request, args) =>
                {
                    // Same layout as MaterialAdded: the arguments are reduced to the single
                    // material reference.
                    request.WriteReference(args.Material);
                },
                async request =>
                {
                    var material = await request.ReadReferenceAsync<ICadMaterial>();
                    return new MaterialRemovedEventArgs
                    {
                        Material = material,
                    };
                }
            )
            .Event<MaterialChangedEventArgs>(MethodIds.Cad_Materials_MaterialChanged,
                (target, handler) => target.MaterialChanged += handler,
                (target, handler) => target.MaterialChanged -= handler,
                target => target.MaterialChanged,
                (request, args) =>
                {
                    // Unlike the other events, this one also sends the material's name and preview
                    // after the reference. The reader below consumes only the reference, so the
                    // last lambda reads the remaining two values.
                    request.WriteReference(args.Material);
                    request.Write(args.Material.Name);
                    request.Write(args.Material.Preview);
                },
                async request =>
                {
                    // Only the reference is read here. The name and preview stay in the request
                    // for the following lambda.
                    var material = await request.ReadReferenceAsync<ICadMaterial>();
                    return new MaterialChangedEventArgs
                    {
                        Material = material,
                    };
                },
                (request, target, args) =>
                {
                    // Reads name and then preview, in the order they were written after the
                    // reference.
                    var name = request.ReadString();
                    var preview = request.ReadMaterialPreview();
                    // The cast requires the resolved material to be a RemoteCadMaterial; any other
                    // type throws here.
                    var remoteMaterial = ((RemoteCadMaterial)args.Material);
                    // Copies the new values into the proxy-side material, so its Name and Preview
                    // match the serving side after the change.
                    remoteMaterial.Name = name;
                    remoteMaterial.Preview = preview;
                }
            )
            .Event<SelectedMaterialChangedEventArgs>(MethodIds.Cad_Materials_SelectedMaterialChanged,
                (target, handler) => target.SelectedMaterialChanged += handler,
                (target, handler) => target.SelectedMaterialChanged -= handler,
                target => target.SelectedMaterialChanged,
                (request, args) =>
                {
                    // The newly selected material is sent as a reference and read back into
                    // SelectedMaterial.
                    request.WriteReference(args.SelectedMaterial);
                },
                async request =>
                {
                    var selectedMaterial = await request.ReadReferenceAsync<ICadMaterial>();
                    return new SelectedMaterialChangedEventArgs
                    {
                        SelectedMaterial = selectedMaterial,
                    };
                }
            )
            .Event<MaterialEditorOpenEventArgs>(MethodIds.Cad_Materials_OpenMaterialEditorRequested,
                (target, handler) => target.OpenMaterialEditorRequested += handler,
                (target, handler) => target.OpenMaterialEditorRequested -= handler,
                target => target.OpenMaterialEditorRequested,
                (request, args) =>
                {
                    // The editor request uses the same single-reference layout, carrying the
                    // material the editor should open on.
                    request.WriteReference(args.SelectedMaterial);
                },
                async request =>
                {
                    // Rebuilds MaterialEditorOpenEventArgs from the received reference, keeping
                    // the serving side's choice of material.
                    var selectedMaterial = await request.ReadReferenceAsync<ICadMaterial>();
                    return new MaterialEditorOpenEventArgs
                    {
                        SelectedMaterial = selectedMaterial,
                    };
                }
            )
            .Event(MethodIds.Cad_Materials_OpenMaterialLibraryRequested,
                (target, handler) => target.OpenMaterialLibraryRequested += handler,
                (target, handler) => target.OpenMaterialLibraryRequested -= handler,
                target => target.OpenMaterialLibraryRequested);

        // Also registers RemoteCadMaterial with the same configurator, the type that the
        // MaterialChanged bridge casts its materials to.
        RemoteCadMaterial.Configure(logic);
    }
}
