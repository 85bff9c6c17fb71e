/*
 * Proxy for the CAD environment. The host identity (HostCad, brand name, version strings, window
 * handle) is received once, when the Initialize factory builds the proxy, and is then served
 * locally without further calls. Every other operation writes its arguments under its MethodIds
 * entry and awaits the call. A paired static On* handler reads the arguments in the same order,
 * invokes the target and writes any result back. Configure registers the factory and the methods
 * and events available on every platform. It then adds the Windows-only and macOS-only ones,
 * depending on the OS the configuring process runs on.
 */
using System;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadEnvironment : RemoteProxy<ICadEnvironment>, ICadEnvironment
    {
        /// <summary>
        /// The required init-only properties must be supplied by an object initializer, which the
        /// factory's reader lambda in Configure does.
        /// </summary>
        public required HostCad HostCad { get; init; }
        public required string HostBrandName { get; init; }
        public required ICadVersionInformation CadVersionInformation { get; init; }
        /// <summary>
        /// The private init can only be set inside this class, which the factory lambda is, so the
        /// handle is fixed for the proxy's lifetime.
        /// </summary>
        private nint HostWindowHandle { get; init; }

        public async Task SetEltadorVersionAsync(string version)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_Environment_SetEltadorVersion);

            call.Request.Write(version);

            // No response is read; the call only completes or fails.
            await call.CallAsync();
        }

        private static async Task OnSetEltadorVersionAsync(ICadEnvironment target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var version = request.ReadString();

            await target.SetEltadorVersionAsync(version);
        }

        /// <summary>
        /// SupportedOSPlatform marks these members for platform analyzers, and Configure registers
        /// the matching handler only when the Windows version check passes.
        /// </summary>
        [SupportedOSPlatform("windows6.1")]
        public async Task<string?> GetHostAppUserModelIdAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_Environment_GetHostAppUserModelId);

            var response = await call.CallAsync().ConfigureAwait(false);

            // The id is read as a nullable string, so a host without an id comes back as null.
            return response.ReadNullableString();
        }

        [SupportedOSPlatform("windows6.1")]
        private static async Task OnGetHostAppUserModelIdAsync(ICadEnvironment target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var appId = await target.GetHostAppUserModelIdAsync();

            response.WriteNullableString(appId);
        }

        [SupportedOSPlatform("windows6.1")]
        public async Task SetHostAppUserModelIdAsync(string? appId)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_Environment_SetHostAppUserModelId);

            // A null id is sent as null, using the nullable encoding that
            // OnSetHostAppUserModelIdAsync reads back.
            call.Request.WriteNullableString(appId);

            await call.CallAsync();
        }

        [SupportedOSPlatform("windows6.1")]
        private static async Task OnSetHostAppUserModelIdAsync(ICadEnvironment target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var appId = request.ReadNullableString();

            await target.SetHostAppUserModelIdAsync(appId);
        }

        /// <summary>
        /// This returns the handle captured at construction and makes no call.
        /// </summary>
        public nint GetHostWindowHandle()
        {
            return HostWindowHandle;
        }

        [SupportedOSPlatform("windows5.0")]
        public async Task<bool> AllowSetForegroundWindowAsync(int processId)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_Environment_AllowSetForegroundWindow);

            call.Request.Write(processId);

            var response = await call.CallAsync().ConfigureAwait(false);

            // The boolean comes from the target's own AllowSetForegroundWindowAsync result,
            // written by OnAllowSetForegroundWindowAsync.
            return response.ReadBoolean();
        }

        [SupportedOSPlatform("windows5.0")]
        private static async Task OnAllowSetForegroundWindowAsync(ICadEnvironment target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var processId = request.ReadInt32();

            var result = await target.AllowSetForegroundWindowAsync(processId);

            response.Write(result);
        }

        /// <summary>
        /// This class never raises these events itself; Configure wires them through Event
        /// registrations, and only on macOS.
        /// </summary>
        [SupportedOSPlatform("macos")]
        public event EventHandler<AsyncEventArgs>? HostApplicationActivated;

        [SupportedOSPlatform("macos")]
        public event EventHandler<AsyncEventArgs>? HostApplicationDeactivated;

        [SupportedOSPlatform("macos")]
        public async Task ActivateHostApplicationAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_Environment_ActivateHostApplication);

            await call.CallAsync();
        }

        [SupportedOSPlatform("macos")]
        private static async Task OnActivateHostApplicationAsync(ICadEnvironment target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.ActivateHostApplicationAsync();
        }

        /// <summary>
        /// These two events are registered in Configure on every platform.
        /// </summary>
        public event EventHandler<AsyncEventArgs>? BlockedApiAccessDetected;

        public event EventHandler<AsyncEventArgs>? ApiAccessAvailable;

        /// <summary>
        /// A call with no arguments and no result: its completion shows that the target's
        /// ExecuteNopInApiContextAsync has finished.
        /// </summary>
        public async Task ExecuteNopInApiContextAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_Environment_ExecuteNopInApiContext);

            await call.CallAsync();
        }

        private static async Task OnExecuteNopInApiContextAsync(ICadEnvironment target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.ExecuteNopInApiContextAsync();
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            // The factory's writer and reader must agree on the field order: HostCad as an int,
            // the brand name, the semantic version string, the informational version string, then
            // the window handle.
            var cad = logic.DefineType<ICadEnvironment, RemoteCadEnvironment>()
                           .Factory(MethodIds.Cad_Environment_Initialize,
                                    (response, target) =>
                                    {
                                        response.Write((int)target.HostCad);
                                        response.Write(target.HostBrandName);

                                        response.Write(target.CadVersionInformation.ToSemanticString());
                                        response.Write(target.CadVersionInformation.ToInformationalString());

                                        // The handle is read back on the other side with ReadInt64
                                        // and narrowed to nint.
                                        response.Write(target.GetHostWindowHandle());
                                    },
                                    response =>
                                    {
                                        // The enum cast performs no range check, so any int the
                                        // writer sent becomes a HostCad value.
                                        var hostCad = (HostCad)response.ReadInt32();
                                        var hostBrandName = response.ReadString();

                                        var hostCadVersionSemantic = response.ReadString();
                                        var hostCadVersionInfo = response.ReadString();

                                        // The version strings are held in a
                                        // RemoteCadVersionInformation rather than in the host's
                                        // own version object.
                                        var hostWindowHandle = (nint)response.ReadInt64();

                                        var result = new RemoteCadEnvironment()
                                        {
                                            HostCad = hostCad,
                                            HostBrandName = hostBrandName,
                                            CadVersionInformation = new RemoteCadVersionInformation(hostCadVersionSemantic, hostCadVersionInfo),
                                            HostWindowHandle = hostWindowHandle,
                                        };

                                        // Nothing is awaited, so the finished proxy is wrapped in
                                        // a completed task.
                                        return Task.FromResult(result);
                                    })
                            .Method(MethodIds.Cad_Environment_SetEltadorVersion, OnSetEltadorVersionAsync)
                            .Method(MethodIds.Cad_Environment_ExecuteNopInApiContext, OnExecuteNopInApiContextAsync)
                            .Event(MethodIds.Cad_Environment_BlockedApiAccessDetected,
                                   (target, handler) => target.BlockedApiAccessDetected += handler,
                                   (target, handler) => target.BlockedApiAccessDetected -= handler,
                                   target => target.BlockedApiAccessDetected)
                            .Event(MethodIds.Cad_Environment_ApiAccessAvailable,
                                   (target, handler) => target.ApiAccessAvailable += handler,
                                   (target, handler) => target.ApiAccessAvailable -= handler,
                                   target => target.ApiAccessAvailable);

            // These checks run in the process that calls Configure, so handlers for Windows
            // 6.1-only methods exist only when that process meets the version.
            if (OperatingSystem.IsWindowsVersionAtLeast(6, 1))
            {
                _ = cad.Method(MethodIds.Cad_Environment_GetHostAppUserModelId, OnGetHostAppUserModelIdAsync)
                       .Method(MethodIds.Cad_Environment_SetHostAppUserModelId, OnSetHostAppUserModelIdAsync);
            }

            // IsWindowsVersionAtLeast(5) passes for any Windows with major version 5 or higher,
            // and is false on other operating systems.
            if (OperatingSystem.IsWindowsVersionAtLeast(5))
            {
                _ = cad.Method(MethodIds.Cad_Environment_AllowSetForegroundWindow, OnAllowSetForegroundWindowAsync);
            }

            // The macOS method and both activation events are registered together, so on other
            // platforms none of them have handlers.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                _ = cad.Method(MethodIds.Cad_Environment_ActivateHostApplication, OnActivateHostApplicationAsync)
                       .Event(MethodIds.Cad_Environment_HostApplicationActivated,
                              (target, handler) => target.HostApplicationActivated += handler,
                              (target, handler) => target.HostApplicationActivated -= handler,
                              target => target.HostApplicationActivated)
                       .Event(MethodIds.Cad_Environment_HostApplicationDeactivated,
                              (target, handler) => target.HostApplicationDeactivated += handler,
                              (target, handler) => target.HostApplicationDeactivated -= handler,
                              target => target.HostApplicationDeactivated);
            }
        }
    }
}
