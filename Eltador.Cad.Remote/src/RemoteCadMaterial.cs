/*
 * Represents a CAD material remotely. When a material crosses over, the factory registered under
 * the initialize id sends its document reference, name and preview, and the receiving side builds
 * a proxy from them. Reading and writing the full material data go through remote calls, and their
 * host-side handlers forward to the real material.
 */
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

/// <summary>
/// Contains the remote logic for <see cref="ICadMaterial"/>
/// </summary>
public class RemoteCadMaterial : RemoteProxy<ICadMaterial>, ICadMaterial {
    public required ICadDocument Document { get; init; }
    public required string Name { get; set; }
    public required MaterialPreview Preview { get; set; }

    public async Task<Material> ReadAsync(TextureSourceOption textureSourceOption = default) {
        using var call = InitializeMethodCall(MethodIds.Cad_Material_Read);
        // The texture source option travels as its int value and is cast back on the host, so both
        // sides need the same enum numbering.
        call.Request.Write((int)textureSourceOption);
        // The inner await yields the response reader once the host has answered, and the outer
        // await reads the material from that reader.
        return await (await call.CallAsync())
                         .ReadMaterialAsync();
    }

    private static async Task OnReadAsync(ICadMaterial target, RemoteBinaryReader request, RemoteBinaryWriter response) {
        var textureSourceOption = (TextureSourceOption)request.ReadInt32();
        var material            = await target.ReadAsync(textureSourceOption);
        // The material goes into the response that the caller's ReadMaterialAsync parses.
        response.Write(material);
    }

    public async Task WriteAsync(Material data) {
        using var call = InitializeMethodCall(MethodIds.Cad_Material_Write);
        call.Request.Write(data);
        await call.CallAsync();
    }

    private static async Task OnWriteAsync(ICadMaterial target, RemoteBinaryReader request, RemoteBinaryWriter response) {
        var data = await request.ReadMaterialAsync();
        await target.WriteAsync(data);
    }

    public static void Configure(IRemoteLogicConfigurator logic) {
        logic.DefineType<ICadMaterial, RemoteCadMaterial>()
             .Factory(MethodIds.Cad_Material_Initialize,
                      (response, target) => {
                          // The writes here must stay in the order reference, name, preview to
                          // match the reads in the deserializer below.
                          response.WriteReference(target.Document);
                          response.Write(target.Name);
                          response.Write(target.Preview);
                      },
                      async response => {
                          var document        = await response.ReadReferenceAsync<ICadDocument>();
                          var name            = response.ReadString();
                          var materialPreview = response.ReadMaterialPreview();
                          return new RemoteCadMaterial {
                              Document = document,
                              Name     = name,
                              Preview  = materialPreview
                          };
                      })
             .Method(MethodIds.Cad_Material_Read, OnReadAsync)
             .Method(MethodIds.Cad_Material_Write, OnWriteAsync);
    }
}
