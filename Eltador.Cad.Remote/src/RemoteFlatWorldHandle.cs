/*
 * Remote proxy for world handles that keeps a local copy of the handle's world snapshot so
 * repeated requests avoid the wire. GetWorldSnapshotAsync fetches the snapshot once under a
 * semaphore and caches it. GetWorldDeltaFromAsync computes deltas locally from cached snapshots
 * when it can. Otherwise it fetches a delta remotely and applies it to the base world to fill the
 * same cache. PickBestMatchAsync only forwards candidate references and returns the chosen one.
 */
using Eltador.Cad.FlatWorld;

namespace Eltador.Cad.Remote;

/// <inheritdoc />
public class RemoteFlatWorldHandle : RemoteProxy<IFlatWorldHandle>, IFlatWorldHandle
{
	/// <summary>
	/// Allows one snapshot load at a time, so concurrent first calls make a single remote request
	/// and later callers get the cached result.
	/// </summary>
	private readonly SemaphoreSlim _snapshotLoadSemaphore = new(1, 1);
	private FlatWorldSnapshot? _cachedSnapshot;

	/// <inheritdoc />
	public async Task<FlatWorldSnapshot> GetWorldSnapshotAsync()
	{
		await _snapshotLoadSemaphore.WaitAsync();

		try
		{
			if (_cachedSnapshot is not null)
			{
				return _cachedSnapshot;
			}

			using var call = InitializeMethodCall(MethodIds.Cad_FlatWorldHandle_GetWorldSnapshot);

			var response = await call.CallAsync();
			var worldData = response.ReadWorld();

			// The cache is assigned only after background reads complete. If anything throws, the
			// cache stays null and the next call retries.
			await response.WaitForBackgroundTasksAsync();

			_cachedSnapshot = worldData;

			return worldData;
		}
		finally
		{
			// Released in finally so that a failed load does not block later callers.
			_snapshotLoadSemaphore.Release();
		}
	}

	private static async Task OnGetWorldSnapshotAsync(IFlatWorldHandle target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var world = await target.GetWorldSnapshotAsync();
		response.Write(world);
	}

	/// <inheritdoc />
	public async Task<FlatWorldDelta> GetWorldDeltaFromAsync(IFlatWorldHandle baseWorldHandle)
	{
		// The base snapshot is needed in both paths: for the local diff, or as the starting point
		// the remote delta is applied to.
		var baseWorld = await baseWorldHandle.GetWorldSnapshotAsync();

		// Calculate delta from cached snapshots if both are ready.
		if (_cachedSnapshot is not null)
		{
			return FlatWorldDelta.CalculateBetween(baseWorld, _cachedSnapshot);
		}

		using var call = InitializeMethodCall(MethodIds.Cad_FlatWorldHandle_GetWorldDeltaFrom);

		call.Request.WriteReference(baseWorldHandle);

		var response = await call.CallAsync();
		var worldDelta = response.ReadWorldDelta();
		// Applying the delta to the base world reconstructs this handle's full snapshot, which is
		// cached so later snapshot and delta calls skip the remote request.
		var world = worldDelta.ApplyTo(baseWorld);
		await response.WaitForBackgroundTasksAsync();

		_cachedSnapshot = world;

		// The delta is returned rather than the reconstructed world, matching what the local path
		// returns.
		return worldDelta;
	}

	private static async Task OnGetWorldDeltaFromAsync(IFlatWorldHandle target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var originWorld = await request.ReadReferenceAsync<IFlatWorldHandle>();
		var delta = await target.GetWorldDeltaFromAsync(originWorld);
		response.Write(delta);
	}

	/// <inheritdoc />
	public async Task<IFlatWorldHandle> PickBestMatchAsync(IFlatWorldHandle[] candidates)
	{
		using var call = InitializeMethodCall(MethodIds.Cad_FlatWorldHandle_PickBestMatch);

		call.Request.WriteReferences(candidates);

		var response = await call.CallAsync();
		return await response.ReadReferenceAsync<IFlatWorldHandle>();
	}

	private static async Task OnPickBestMatchAsync(IFlatWorldHandle target, RemoteBinaryReader request, RemoteBinaryWriter response)
	{
		var candidates = await request.ReadReferencesAsync<IFlatWorldHandle>();

		var callResult = await target.PickBestMatchAsync(candidates);
		response.WriteReference(callResult);
	}

	/// <summary>
	/// Configures the remote logic of this type.
	/// </summary>
	/// <param name="logic">The remote logic to configure.</param>
	public static void Configure(IRemoteLogicConfigurator logic)
	{
		logic.DefineType<IFlatWorldHandle, RemoteFlatWorldHandle>()
			.Factory()
			.Method(MethodIds.Cad_FlatWorldHandle_GetWorldSnapshot, OnGetWorldSnapshotAsync)
			.Method(MethodIds.Cad_FlatWorldHandle_GetWorldDeltaFrom, OnGetWorldDeltaFromAsync)
			.Method(MethodIds.Cad_FlatWorldHandle_PickBestMatch, OnPickBestMatchAsync);
	}
}
