/*
 * Mirrors a BIM element across the remote connection. Configure registers a factory. Its writer
 * sends the real element's name, category and associated instance ids, and its reader builds a
 * RemoteBimElement from them in the same order, so these values are fixed when the proxy is
 * created. GetAllInfoAsync is the only call that crosses the wire afterwards: the proxy sends an
 * empty request, and OnGetAllInfoAsync answers with a length-prefixed array of BimInfo values.
 */
using Eltador.Cad.Bim;
using Eltador.Cad.FlatWorld;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class RemoteBimElement : RemoteProxy<IBimElement>, IBimElement
{
    public required string Name { get; init; }
    public required string CategoryName { get; init; }
    public required FlatWorldContentInstanceId[] AssociatedInstanceIds { get; init; }

    public async Task<BimInfo[]> GetAllInfoAsync()
    {
        using var call = InitializeMethodCall(MethodIds.Cad_BimElement_GetAllInfo);

        var response = await call.CallAsync();

        // Reads the count that OnGetAllInfoAsync writes first; a count of zero yields an empty
        // array.
        var length = response.ReadInt32();
        var infos = new BimInfo[length];
        for (int i = 0; i < length; ++i)
        {
            infos[i] = response.ReadBimInfo();
        }

        return infos;
    }

    public static void Configure(IRemoteLogicConfigurator logic)
    {
        var type = logic.DefineType<IBimElement, RemoteBimElement>();

        type.Factory(MethodIds.Cad_BimElement_Initialize, static (response, target) =>
        {
            response.Write(target.Name);
            response.Write(target.CategoryName);

            // Ids go out as an int count followed by one int per id, so ids 4 and 9 become 2, 4,
            // 9; the reader below must consume exactly this layout.
            response.Write(target.AssociatedInstanceIds.Length);
            foreach (var instanceId in target.AssociatedInstanceIds)
            {
                response.Write((int)instanceId);
            }
        }, static (response) =>
        {
            var name = response.ReadString();
            var category = response.ReadString();

            var length = response.ReadInt32();
            var associatedInstanceIds = new FlatWorldContentInstanceId[length];
            for (int i = 0; i < length; ++i)
            {
                associatedInstanceIds[i] = new FlatWorldContentInstanceId(response.ReadInt32());
            }

            return Task.FromResult(new RemoteBimElement
            {
                Name = name,
                CategoryName = category,
                AssociatedInstanceIds = associatedInstanceIds,
            });
        });

        type.Method(MethodIds.Cad_BimElement_GetAllInfo, OnGetAllInfoAsync);
    }

    private static async Task OnGetAllInfoAsync(IBimElement target, RemoteBinaryReader request, RemoteBinaryWriter response)
    {
        var infos = await target.GetAllInfoAsync();

        response.Write(infos.Length);
        foreach (var info in infos)
        {
            response.Write(info);
        }
    }
}
