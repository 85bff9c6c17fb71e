/*
 * Wraps another IPluginApi and forwards every interface call to it unchanged, after first calling
 * Reset on the CommandRouter it was given. Arguments, out parameters and return values pass
 * straight through, so callers see the inner API's behaviour plus one router reset per call. The
 * reset runs before the forwarded call, so it has already happened even when the inner call
 * throws. Both collaborators come from the caller and are neither created nor disposed here.
 */
using System;
using Eltador.Sollavex.Plugin.Api.Delegates;
using GlmSharp;

namespace MaterialConversion;

/// <summary>
/// Adding a member to IPluginApi means adding a wrapper here that calls ResetDispatcher before
/// delegating; a wrapper that skips it would leave the router unreset for that call.
/// </summary>
public sealed class GuardedSollavexApi : IPluginApi
{
	/// <summary>
	/// Supplied by the caller, so any other holder of the same router instance observes each reset.
	/// </summary>
	private readonly CommandRouter dispatcher;

	/// <summary>
	/// Services every call; this class changes no argument or result.
	/// </summary>
	private readonly IPluginApi innerApi;

	/// <summary>
	/// Neither argument is checked; a null dispatcher makes the first forwarded call throw inside
	/// ResetDispatcher before the inner API is reached.
	/// </summary>
	public GuardedSollavexApi(IPluginApi innerApi, CommandRouter dispatcher)
	{
		this.innerApi = innerApi;
		this.dispatcher = dispatcher;
	}

	public int GetSdkVersion()
	{
		ResetDispatcher();
		return innerApi.GetSdkVersion();
	}

	public int GetCadVersion()
	{
		ResetDispatcher();
		return innerApi.GetCadVersion();
	}

	public int GetCadYear()
	{
		ResetDispatcher();
		return innerApi.GetCadYear();
	}

	/// <summary>
	/// The out value is whatever the inner call assigns, passed through untouched.
	/// </summary>
	public bool RegisterVgs(Guid renderQueueId, out int renderQueueViewPaneId)
	{
		ResetDispatcher();
		return innerApi.RegisterVgs(renderQueueId, out renderQueueViewPaneId);
	}

	public bool IsRegisteredVgs(Guid renderQueueId)
	{
		ResetDispatcher();
		return innerApi.IsRegisteredVgs(renderQueueId);
	}

	public bool UnregisterVgs(Guid renderQueueId)
	{
		ResetDispatcher();
		return innerApi.UnregisterVgs(renderQueueId);
	}

	public bool UnregisterVgsForClosedQueue(Guid renderQueueId)
	{
		ResetDispatcher();
		return innerApi.UnregisterVgsForClosedQueue(renderQueueId);
	}

	public void RegisterVgsEvents(VgsDelegateContainer delegates)
	{
		ResetDispatcher();
		innerApi.RegisterVgsEvents(delegates);
	}

	public void UnregisterVgsEvents()
	{
		ResetDispatcher();
		innerApi.UnregisterVgsEvents();
	}

	public void RegisterOnDocumentEvent(DocumentEventCallback onDocumentEvent)
	{
		ResetDispatcher();
		innerApi.RegisterOnDocumentEvent(onDocumentEvent);
	}

	public void UnregisterOnDocumentEvent()
	{
		ResetDispatcher();
		innerApi.UnregisterOnDocumentEvent();
	}

	public void RegisterApplicationEvents(ApplicationDelegateContainer delegates)
	{
		ResetDispatcher();
		innerApi.RegisterApplicationEvents(delegates);
	}

	public void UnregisterApplicationEvents()
	{
		ResetDispatcher();
		innerApi.UnregisterApplicationEvents();
	}

	public void RegisterGetToolIds(EnvironmentCallback getToolIds)
	{
		ResetDispatcher();
		innerApi.RegisterGetToolIds(getToolIds);
	}

	public void RegisterGetTool(GetToolDelegate getTool)
	{
		ResetDispatcher();
		innerApi.RegisterGetTool(getTool);
	}

	public void RegisterGetToolModes(ToolModeCallback getToolModes)
	{
		ResetDispatcher();
		innerApi.RegisterGetToolModes(getToolModes);
	}

	public void RegisterOnToolModeExecute(ModeChangedCallback onToolModeExecute)
	{
		ResetDispatcher();
		innerApi.RegisterOnToolModeExecute(onToolModeExecute);
	}

	public void RegisterOnToolExecute(ToolActivatedCallback onToolExecute)
	{
		ResetDispatcher();
		innerApi.RegisterOnToolExecute(onToolExecute);
	}

	public void ExecuteToolRefresh(Guid id)
	{
		ResetDispatcher();
		innerApi.ExecuteToolRefresh(id);
	}

	public void ReadAllEmbeddedData(FileFormat tagType, DataCallback pushback)
	{
		ResetDispatcher();
		innerApi.ReadAllEmbeddedData(tagType, pushback);
	}

	/// <summary>
	/// The data array and dataSize are forwarded as given, with no check that the size matches the
	/// array length.
	/// </summary>
	public void SetEmbeddedData(Guid id, FileFormat tagType, Byte[] data, UIntPtr dataSize)
	{
		ResetDispatcher();
		innerApi.SetEmbeddedData(id, tagType, data, dataSize);
	}

	public void ClearEmbeddedData(Guid id, FileFormat tagType)
	{
		ResetDispatcher();
		innerApi.ClearEmbeddedData(id, tagType);
	}

	public void RegisterLogMethod(LoggingDelegates.LogMessageDelegate callback)
	{
		ResetDispatcher();
		innerApi.RegisterLogMethod(callback);
	}

	public void SetLogLevel(LogLevel level)
	{
		ResetDispatcher();
		innerApi.SetLogLevel(level);
	}

	public void SetupInitialCamera()
	{
		ResetDispatcher();
		innerApi.SetupInitialCamera();
	}

	public SamplingQuality GetCurrentLayerType()
	{
		ResetDispatcher();
		return innerApi.GetCurrentLayerType();
	}

	public void RegisterGetPaletteAddedMessage(PaletteAddedMessageDelegate getPalettAddedMessage)
	{
		ResetDispatcher();
		innerApi.RegisterGetPaletteAddedMessage(getPalettAddedMessage);
	}

	public void RegisterAssetEvents(AssetDelegateContainer assetDelegateContainer)
	{
		ResetDispatcher();
		innerApi.RegisterAssetEvents(assetDelegateContainer);
	}

	public void UnregisterAssetEvents()
	{
		ResetDispatcher();
		innerApi.UnregisterAssetEvents();
	}

	public void GetAllMaterials(EntryCallback receiveMaterialEntry)
	{
		ResetDispatcher();
		innerApi.GetAllMaterials(receiveMaterialEntry);
	}

	public bool TryGetSollavexMaterialById(int id, MaterialCallback receiveMaterial)
	{
		ResetDispatcher();
		return innerApi.TryGetSollavexMaterialById(id, receiveMaterial);
	}

	public bool TryGetSollavexMaterialByName(string name, MaterialCallback receiveMaterial)
	{
		ResetDispatcher();
		return innerApi.TryGetSollavexMaterialByName(name, receiveMaterial);
	}

	public bool TryGetEltadorMaterialById(int id, EltadorMaterialReceiver receiveMaterial)
	{
		ResetDispatcher();
		return innerApi.TryGetEltadorMaterialById(id, receiveMaterial);
	}

	public bool TryGetEltadorMaterialByName(string name, EltadorMaterialReceiver receiveMaterial)
	{
		ResetDispatcher();
		return innerApi.TryGetEltadorMaterialByName(name, receiveMaterial);
	}

	/// <summary>
	/// The boolean result comes only from the inner API.
	/// </summary>
	public bool TryUpdateMaterial(IImageSource sollavexMaterial, EltadorMaterial eltadorMaterial, AttachedImages images)
	{
		ResetDispatcher();
		return innerApi.TryUpdateMaterial(sollavexMaterial, eltadorMaterial, images);
	}

	public void RegisterMaterialEvents(ShutdownCallback onMaterialListChanged)
	{
		ResetDispatcher();
		innerApi.RegisterMaterialEvents(onMaterialListChanged);
	}

	public void UnregisterMaterialEvents()
	{
		ResetDispatcher();
		innerApi.UnregisterMaterialEvents();
	}

	public void GetAllScenes(SceneCallback receiveScene)
	{
		ResetDispatcher();
		innerApi.GetAllScenes(receiveScene);
	}

	public bool TryGetHeliodon(int sceneId, HeliodonCallback receiveHeliodon)
	{
		ResetDispatcher();
		return innerApi.TryGetHeliodon(sceneId, receiveHeliodon);
	}

	public void CreateSceneInteractively(dmat4x3 sceneCamera)
	{
		ResetDispatcher();
		innerApi.CreateSceneInteractively(sceneCamera);
	}

	public double GetPerspectiveDistance()
	{
		ResetDispatcher();
		return innerApi.GetPerspectiveDistance();
	}

	public void ActivateScene(int sceneId)
	{
		ResetDispatcher();
		innerApi.ActivateScene(sceneId);
	}

	public void RegisterMultiViewEvents(MultiViewStateChangedDelegate onMultiViewStateChanged)
	{
		ResetDispatcher();
		innerApi.RegisterMultiViewEvents(onMultiViewStateChanged);
	}

	public void UnregisterMultiViewEvents()
	{
		ResetDispatcher();
		innerApi.UnregisterMultiViewEvents();
	}

	public void PlaceAsset(AssetPlacement assetPlacement)
	{
		ResetDispatcher();
		innerApi.PlaceAsset(assetPlacement);
	}

	/// <summary>
	/// LiveSyncController treats any value other than Running as a reason to pause.
	/// </summary>
	public LiveSyncPauseState ShouldPauseLiveSync()
	{
		// The reset also happens on this query, which LiveSyncController calls from both its pause
		// path and its resume path.
		ResetDispatcher();
		return innerApi.ShouldPauseLiveSync();
	}

	public void ShowMessageBox(string title, string body)
	{
		ResetDispatcher();
		innerApi.ShowMessageBox(title, body);
	}

	public void ShowMessageBoxCritical(string title, string body)
	{
		ResetDispatcher();
		innerApi.ShowMessageBoxCritical(title, body);
	}

	/// <summary>
	/// The single place the reset occurs; each public member calls it as its first statement.
	/// </summary>
	private void ResetDispatcher()
	{
		dispatcher.Reset();
	}
}
