/*
 * Holds five init-only values describing what the CAD side supports, and registers with the remote
 * logic how to send and rebuild them. The values travel without names, so the writer and the
 * reader in Configure must keep the same field order.
 */
using Eltador.Remote;

using System.Threading.Tasks;

namespace Eltador.Cad.Remote;
using static MethodIds;

public class RemoteCadConfiguration : RemoteProxy<ICadConfiguration>, ICadConfiguration
{
	public required bool       HasRpcSupport                { get; init; }
	public required bool       IsBimSupported               { get; init; }
	public required string     NameForViews                 { get; init; }
	public required bool       AllowCadInputDuringExport    { get; init; }
	public required bool       AreMaterialPersistentIdsSupported	{ get; init; }

	public static void Configure(IRemoteLogicConfigurator logic)
	{
		// The first lambda writes an existing configuration into the response. The second reads
		// one back and builds a new proxy instance. Both are bound to the
		// Cad_Configuration_Initialize method id.
		logic.DefineType<ICadConfiguration, RemoteCadConfiguration>()
			.Factory(Cad_Configuration_Initialize, (response, target) =>
			{
		     	response.Write(target.HasRpcSupport);
		     	response.Write(target.IsBimSupported);
		     	response.Write(target.NameForViews);
		     	response.Write(target.AllowCadInputDuringExport);
		     	response.Write(target.AreMaterialPersistentIdsSupported);
			}, response =>
			{
				// Reads follow the write order exactly: two booleans, a string, then two booleans.
				// A new field must go in at the same position in both lambdas.
				var hasRpcSupport               = response.ReadBoolean();
				var isBinSupported              = response.ReadBoolean();
				var nameForViews                = response.ReadString();
				var allowCadInputDuringExport   = response.ReadBoolean();
                var areMaterialPersistentIdsSupported = response.ReadBoolean();

				// The null-forgiving operator on nameForViews only silences the compiler and does
				// no runtime check.
				var remote = new RemoteCadConfiguration
				{
					HasRpcSupport                = hasRpcSupport,
					IsBimSupported               = isBinSupported,
					NameForViews                 = nameForViews!,
					AllowCadInputDuringExport    = allowCadInputDuringExport,
                    AreMaterialPersistentIdsSupported = areMaterialPersistentIdsSupported
				};

				// No asynchronous work happens here, so the proxy is wrapped in a completed task.
				return Task.FromResult(remote);
			});
	}
}
