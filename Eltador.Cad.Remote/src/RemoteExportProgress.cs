
/*
 * Remote proxy for export progress reporting. The client writes the percentage and description,
 * and the server handler reads them back in the same order, rebuilds a ProgressInfo and forwards
 * it to the real target.
 */
namespace Eltador.Cad.Remote;

/// <inheritdoc />
public class RemoteExportProgress : RemoteProxy<IExportProgress>, IExportProgress
{
	/// <inheritdoc />
	public async Task ReportProgressAsync(ProgressInfo progress)
	{
		using var call = InitializeMethodCall(MethodIds.Cad_ExportProgress_ReportProgress);

		// The server reads this value with ReadInt32 and then a string, so both sides must keep
		// this order and types.
		call.Request.Write(progress.Progress);
		call.Request.Write(progress.Description);

		await call.CallAsync();
	}


	private static async Task OnReportProgressAsync(IExportProgress target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var progress = request.ReadInt32();
		var description = request.ReadString();
		await target.ReportProgressAsync(new ProgressInfo(progress, description));
	}

	/// <summary>
	/// Configures the remote logic of this type.
	/// </summary>
	/// <param name="logic">The remote logic to configure.</param>
	public static void Configure(IRemoteLogicConfigurator logic)
	{
		logic.DefineType<IExportProgress, RemoteExportProgress>()
			.Factory()
			.Method(MethodIds.Cad_ExportProgress_ReportProgress, OnReportProgressAsync);
	}
}
