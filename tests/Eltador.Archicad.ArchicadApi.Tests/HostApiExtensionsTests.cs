using System.Reflection;
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using GlmSharp;
using Xunit;

namespace Eltador.Archicad.ArchicadApi.Tests;

public class HostApiExtensionsTests
{
    /// <summary>
    /// Answers the IHostApi calls a test names; any other call fails the test.
    /// </summary>
    public class HostApiFake : DispatchProxy
    {
        /// <summary>
        /// Keys are IHostApi method names, so overloads share one entry. A call with no entry
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, Func<object[], object>> Calls = [];

        public static (IHostApi Api, HostApiFake Fake) Create()
        {
            var api = Create<IHostApi, HostApiFake>();
            return (api, (HostApiFake)(object)api);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) => Calls[targetMethod.Name](args);
    }

    [Fact]
    public void MaterialLookups_AndUndoScopes_FollowTheHostsAnswers()
    {
        var (api, fake) = HostApiFake.Create();
        // "Brick" gives one index and "Tile" gives two. FindMaterial accepts the single match and
        // throws on two.
        fake.Calls["ACWAPI_GetLibraryMaterialIndices"] = args => (string)args[0] == "Brick"
            ? new[] { new LibraryMaterialIndex { Index = 2 } }
            : new[] { new LibraryMaterialIndex { Index = 3 }, new LibraryMaterialIndex { Index = 4 } };
        Assert.Equal(2, api.ACWAPI_FindMaterial("Brick").Index);
        Assert.Throws<ArchicadInternalException>(() => api.ACWAPI_FindMaterial("Tile"));

        HostApiErrCode returnedToHost = default;
        // The callback handed to the host turns a managed exception into APIERR_CANCEL for the
        // host. The _Safe wrapper then rethrows it to its caller once the host returns.
        fake.Calls["ACWAPI_ExecuteInUndoScope"] = args =>
        {
            returnedToHost = ((HostApi.UndoableCallback)args[1])();
            return HostApiErrCode.NO_ERROR;
        };
        Assert.Throws<InvalidOperationException>(() => api.ACWAPI_ExecuteInUndoScope_Safe("Place", () => throw new InvalidOperationException()));
        Assert.Equal(HostApiErrCode.APIERR_CANCEL, returnedToHost);
    }

    [Fact]
    public void ReadMaterialData_LoadsTextureBytesTheHostLeftOut()
    {
        var (api, fake) = HostApiFake.Create();
        // Only the diffuse texture lacks bytes, so only it is asked of the host and filled in on
        // the same object; bump's [7] must stay.
        var diffuse = new ArchicadTexture { Filepath = "/tex/wood.jpg" };
        var bump = new ArchicadTexture { Filepath = "/tex/bump.png", Content = [7] };
        fake.Calls["ACWAPI_ReadViewMaterialData"] = _ => new ArchicadMaterialData
        {
            EltadorMaterialData = new EltadorMaterialData { DiffuseTexture = diffuse, BumpTexture = bump }
        };
        EltadorMaterialTextureData requested = null;
        fake.Calls["ACWAPI_ReadTextureDataContent"] = args =>
        {
            requested = (EltadorMaterialTextureData)args[0];
            return new EltadorMaterialTextureData { Diffuse = new TextureData { Path = requested.Diffuse.Path, Content = [1, 2] } };
        };

        api.ACWAPI_ReadMaterialData(new ViewMaterialIndex { Index = 1 });

        Assert.Equal("/tex/wood.jpg", requested.Diffuse.Path);
        Assert.Equal([1, 2], diffuse.Content);
        Assert.Equal([7], bump.Content);
    }

    [Fact]
    public void LightTransformation_HasUpForwardAndPositionAsColumns()
    {
        // Up (0,0,2) and Dir (0,3,0) come out normalised as columns 0 and 2. Column 1 is up ×
        // forward = z × y = (-1,0,0), and column 3 is the position.
        var light = new LightParams
        {
            Pos = new VertexParams { X = 1, Y = 2, Z = 3 },
            Up = new VectorParams { Z = 2 },
            Dir = new VectorParams { Y = 3 }
        };

        var m = light.GetTransformationMatrix();

        Assert.Equal(new dvec4(0, 0, 1, 0), m.Column0);
        Assert.Equal(new dvec4(-1, 0, 0, 0), m.Column1);
        Assert.Equal(new dvec4(0, 1, 0, 0), m.Column2);
        Assert.Equal(new dvec4(1, 2, 3, 1), m.Column3);
    }

    [Fact]
    public unsafe void ParameterLists_AreFlattenedNumericFirst()
    {
        // These are unmanaged copies for UniString to point at, and they are freed in finally.
        var names = new[] { "w", "xs", "tags", "m" }.Select(Marshal.StringToHGlobalUni).ToArray();
        var texts = new[] { "a", "b" }.Select(Marshal.StringToHGlobalUni).ToArray();
        try
        {
            var numbers = new[] { 1.5, 2.0, 3.0 };
            // As the asserts show, each range covers [first, second): w takes numbers[0], and xs
            // takes numbers[1] and numbers[2].
            var numericRanges = new[] { new API_ParameterRange(new UniString(names[0]), 0, 1, API_RangeType.SingleValue), new API_ParameterRange(new UniString(names[1]), 1, 3, API_RangeType.OneDimensional) };
            var strings = texts.Select(t => new UniString(t)).ToArray();
            var stringRanges = new[] { new API_ParameterRange(new UniString(names[2]), 0, 2, API_RangeType.OneDimensional) };
            var target = new List<KeyValuePair<string, object>>();
            fixed (double* n = numbers) fixed (API_ParameterRange* nr = numericRanges) fixed (UniString* s = strings) fixed (API_ParameterRange* sr = stringRanges)
            {
                ParameterListMapper.Map(new API_ParameterListGroup(new(n, nr, 2), new(s, sr, 1)), target);

                var twoDimensional = new API_ParameterRange(new UniString(names[3]), 0, 1, API_RangeType.MultiDimensional);
                var group = new API_ParameterListGroup(new(n, &twoDimensional, 1), default);
                // A multi-dimensional range is not mapped and throws.
                Assert.Throws<NotSupportedException>(() => ParameterListMapper.Map(group, []));
            }

            // Numeric ranges come first. A one-dimensional numeric range becomes one double[]
            // entry, but a string range gives one entry per element under the same key.
            Assert.Equal(["w", "xs", "tags", "tags"], target.Select(p => p.Key));
            Assert.Equal(1.5, target[0].Value);
            Assert.Equal([2.0, 3.0], (double[])target[1].Value);
            Assert.Equal(["a", "b"], target.Skip(2).Select(p => p.Value));
        }
        finally
        {
            foreach (var p in names.Concat(texts)) Marshal.FreeHGlobal(p);
        }
    }
}
