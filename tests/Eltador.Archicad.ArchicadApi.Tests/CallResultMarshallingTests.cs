using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials;
using Eltador.Archicad.ArchicadApi.Materials;
using Xunit;

namespace Eltador.Archicad.ArchicadApi.Tests;

public unsafe class CallResultMarshallingTests
{
    /// <summary>
    /// Cleanup is a static unmanaged entry point and holds no state, so it records into this list.
    /// The list is per thread, and each test resets it before use.
    /// </summary>
    [ThreadStatic] private static List<int> _freed;

    /// <summary>
    /// Cleanup records the int the result points at, so the asserts can tell which host result was
    /// freed (7 from the first result, 0 from the failed one).
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void Cleanup(void* result) => _freed.Add(*(int*)result);

    private static NativeApiCallResult<int> Native(HostApiErrCode errCode, int value) =>
        new(errCode, value, &Cleanup);

    [Fact]
    public void CallResult_ConvertsTheValueThenFreesTheHostResult_AndFailsOnAnErrorCode()
    {
        _freed = [];
        var marshaller = new ApiCallResultMarshaller<int, int>.NativeToManaged();
        marshaller.FromUnmanaged(Native(HostApiErrCode.NO_ERROR, 7));
        // This plays the element conversion: doubling turns 7 into 14, so the result must carry
        // the converted value rather than the raw one.
        marshaller.GetManagedValuesDestination(1)[0] = marshaller.GetUnmanagedValuesSource(1)[0] * 2;
        var result = marshaller.ToManaged();
        marshaller.Free();

        Assert.True(result.IsOk());
        Assert.Equal(14, (int)result);
        Assert.Equal([7], _freed);

        var failed = new ApiCallResultMarshaller<int, int>.NativeToManaged();
        failed.FromUnmanaged(Native(HostApiErrCode.APIERR_BADINDEX, 0));
        // The error code surfaces only when the values are reached, yet Free still hands the host
        // result to Cleanup.
        Assert.Throws<ArchicadInternalException>(() => failed.GetManagedValuesDestination(1).Length);
        failed.Free();
        Assert.Equal([7, 0], _freed);
    }

    [Fact]
    public void ScopedCallResult_FreesOnlyWhenTheIndicesAreDisposed()
    {
        _freed = [];
        var values = new uint[] { 3, 5 };
        fixed (uint* data = values)
        {
            var marshaller = new ScopedApiCallResultMarshaller<ViewMaterialIndex[], MaterialIndexArray>.NativeToManaged();
            marshaller.FromUnmanaged(new NativeApiCallResult<MaterialIndexArray>(HostApiErrCode.NO_ERROR, new MaterialIndexArray(data, 2), &Cleanup));
            marshaller.GetManagedValuesDestination(1)[0] =
                MaterialIndexArrayMarshaller.NativeToManagedView.ConvertToManaged(marshaller.GetUnmanagedValuesSource(1)[0]);
            var result = marshaller.ToManaged();
            // The scoped marshaller's Free leaves the host result alone; ownership moves to
            // result.Cleanup.
            marshaller.Free();
            Assert.Empty(_freed);

            using (var indices = new MaterialIndexEnumberable<ViewMaterialIndex>(result.Value, result.Cleanup))
            {
                Assert.Equal([new ViewMaterialIndex { Index = 3 }, new ViewMaterialIndex { Index = 5 }], indices);
                // Dispose runs twice, here and again at the end of the using block; Single proves
                // the host result is freed only once.
                indices.Dispose();
            }
            Assert.Single(_freed);
        }

        var failed = new ScopedApiCallResultMarshaller<ViewMaterialIndex[], MaterialIndexArray>.NativeToManaged();
        // Unlike the unscoped marshaller, an error code throws already in FromUnmanaged, with a
        // default value and a null cleanup.
        Assert.Throws<ArchicadInternalException>(() =>
            failed.FromUnmanaged(new NativeApiCallResult<MaterialIndexArray>(HostApiErrCode.APIERR_GENERAL, default, null)));
    }

    [Fact]
    public void HostStructs_KeepTheirNativeLayout_ThroughTheLayoutMarshaller()
    {
        foreach (var (managed, native) in new[]
                 {
                     (typeof(API_NavigatorItem), typeof(NativeLayout.API_NavigatorItem)), (typeof(API_NavigatorView), typeof(NativeLayout.API_NavigatorView)),
                     (typeof(API_NavigatorSet), typeof(NativeLayout.API_NavigatorSet)), (typeof(API_3DWindowInfo), typeof(NativeLayout.API_3DWindowInfo)),
                     (typeof(ProjectionInfoParams), typeof(NativeLayout.ProjectionInfoParams)), (typeof(CameraInfo), typeof(NativeLayout.CameraInfo)),
                     (typeof(EltadorAssetData), typeof(NativeLayout.EltadorAssetData)), (typeof(ArchicadTransform), typeof(NativeLayout.ArchicadTransform)),
                 })
        {
            // The two layouts must have equal sizes for the layout marshaller to convert between
            // them.
            Assert.True(Marshal.SizeOf(managed) == Marshal.SizeOf(native), managed.Name);
        }

        var item = new API_NavigatorItem { Name = "Door", guid = Guid.NewGuid(), customName = true };
        var native1 = LayoutMarshaller<API_NavigatorItem, NativeLayout.API_NavigatorItem>.ConvertToUnmanaged(item);
        var back = LayoutMarshaller<API_NavigatorItem, NativeLayout.API_NavigatorItem>.ConvertToManaged(native1);
        Assert.Equal(("Door", item.guid, true), (back.Name, back.guid, (bool)back.customName));
        // The name's text sits at the very start of the native struct, as UTF-16.
        Assert.Equal('D', *(char*)&native1);
    }

    [Fact]
    public void StringPropertyCallback_ReadsTheHostsWideStrings()
    {
        string received = null;
        HostApi.OnStringProperty onString = (_, _, value) => received = value;
        var fromHost = (delegate* unmanaged[Stdcall]<char*, char*, char*, void>)Marshal.GetFunctionPointerForDelegate(onString);
        fixed (char* name = "Finish", group = "Surfaces", value = "Oak veneer")
        {
            fromHost(name, group, value);
        }

        // The function pointer does not keep the delegate alive, so it must stay rooted until
        // after the call.
        GC.KeepAlive(onString);
        Assert.Equal("Oak veneer", received);
    }
}
