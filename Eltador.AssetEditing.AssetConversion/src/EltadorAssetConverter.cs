/*
 * Wraps an external converter executable to turn model files into glTF, encrypt and decrypt
 * material textures, and build an in-memory AssetPackage from the converted glTF. Every operation
 * follows the same pattern: create a random temp directory, register it with the deletion queue,
 * run the executable, then judge success by whether the expected output file exists.
 * ConvertToAsset calls ConvertToGltf first. It then maps glTF accessors to deduplicated buffer
 * views and copies their bytes into one encrypted BufferBuilder. If requested, it also appends a
 * collision mesh read from the matching "_phys" glTF. Materials are packed from the same temp
 * directory, so packing must happen before that directory is deleted.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Eltador.ContentTooling.Common.IO;
using Eltador.AssetEditing.Gltf;
using Eltador.IO;
using Eltador.Execution;
using Eltador.ExtensionMethods;
using Eltador.FileFormats;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using GlmSharp;

namespace Eltador.AssetEditing.AssetConversion
{
    public class EltadorAssetConverter : IEltadorAssetConverter
    {
        /// <summary>
        /// The converter writes the collision model next to the main model, with this suffix before
        /// the extension. It is used both to skip that file in ConvertToGltf and to locate it in
        /// ExtractPhysMesh.
        /// </summary>
        private const string PhysGltfSuffix = "_phys";
        private const string GltfExtension = ".gltf";
        private const string EncryptedMaterialExtension = ".ee";

        public const string DefaultVariantName = "Default";

        /// <summary>
        /// A single executable handles conversion, encryption and decryption; only the first
        /// argument or the argument layout differs.
        /// </summary>
        private readonly string _converterExe;
        private readonly IProcessProvider _processProvider;
        private readonly IFileSystemProvider _fileSystem;
        /// <summary>
        /// Every temp directory created here is registered with this queue instead of being deleted
        /// directly, so returned paths stay valid for the caller.
        /// </summary>
        private readonly IDeletionQueue _deletionQueue;
        private readonly MaterialPacker _materialPacker;
        private readonly ILogger _logger;

        public EltadorAssetConverter(IApplicationDirectories applicationDirectories, IProcessProvider processProvider,
            IFileSystemProvider fileSystem, IDeletionQueue deletionQueue, MaterialPacker materialPacker, ILogger logger)
        {
            _processProvider = processProvider;
            _fileSystem = fileSystem;
            _deletionQueue = deletionQueue;
            _materialPacker = materialPacker;
            _logger = logger;

            // The constructor fails fast if the executable is absent. The exception message
            // carries only the file name, not the full path.
            _converterExe = applicationDirectories.AssetConverterGltfExe;
            if (!fileSystem.Exists(_converterExe)) {
                var fileName = Path.GetFileName(_converterExe);
                throw new FileNotFoundException($"Unable to locate '{fileName}'");
            }
        }

        /// <summary>
        /// Requires the ".ee" extension, otherwise it logs and throws. The output name drops that
        /// extension, e.g. "wood.png.ee" becomes "wood.png" inside a fresh temp directory.
        /// </summary>
        public string DecryptMaterialTexture(string sourceFile)
        {
            if (!IsEncryptedMaterialTexture(sourceFile)) {
                LogErrorAndThrowConversionFailedException("Decryption failed, source file is not encrypted.",
                    sourceFile);
            }

            var tempDirectory = Path.Combine(TempPath.GetTempPath(), "AssetEditor-" + Path.GetRandomFileName());
            _fileSystem.CreateDirectory(tempDirectory);
            _deletionQueue.AddDirectoryDeletion(tempDirectory);

            var targetFile = Path.Combine(tempDirectory, Path.GetFileNameWithoutExtension(sourceFile));
            var argumentList = $"decrypt \"{sourceFile}\" \"{targetFile}\"";
            _logger.LogInformation("Decrypting material");
            _logger.LogInformation(_converterExe + " " + argumentList);
            // The process exit code is ignored; the existence check below is the only success
            // test.
            _processProvider.StartInBackground(_converterExe, argumentList).WaitForExit();

            if (!_fileSystem.Exists(targetFile)) {
                LogErrorAndThrowConversionFailedException("Decryption failed, result file is missing.", sourceFile);
            }

            return targetFile;
        }

        /// <summary>
        /// Appends ".ee" to the full file name, e.g. "wood.png" becomes "wood.png.ee" in a fresh
        /// temp directory. The input is not checked for already being encrypted.
        /// </summary>
        public string EncryptMaterialTexture(string sourceFile)
        {
            var tempDirectory = Path.Combine(TempPath.GetTempPath(), "AssetEditor-" + Path.GetRandomFileName());
            _fileSystem.CreateDirectory(tempDirectory);
            _deletionQueue.AddDirectoryDeletion(tempDirectory);

            var targetFile = Path.Combine(tempDirectory, Path.GetFileName(sourceFile) + EncryptedMaterialExtension);
            var argumentList = $"encrypt \"{sourceFile}\" \"{targetFile}\"";
            _logger.LogInformation("Encrypting material");
            _logger.LogInformation(_converterExe + " " + argumentList);
            _processProvider.StartInBackground(_converterExe, argumentList).WaitForExit();

            if (!_fileSystem.Exists(targetFile)) {
                LogErrorAndThrowConversionFailedException("Encryption failed, result file is missing.", sourceFile);
            }

            return targetFile;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "x.EE" is not treated as encrypted.
        /// </summary>
        public bool IsEncryptedMaterialTexture(string sourceFile)
        {
            return Path.GetExtension(sourceFile) == EncryptedMaterialExtension;
        }

        /// <summary>
        /// Returns the path of a glTF ready for ConvertToAsset. A .gltf source that already
        /// declares the "ENS_material" extension, or requires "ENS_buffer", is returned unchanged
        /// without running the converter or creating a temp directory.
        /// </summary>
        public string ConvertToGltf(
            string sourceFile, EltadorAssetConverterOptions? options = null,
            CancellationToken cancellationToken = default)
        {
            var isSourceGltf = string.Equals(Path.GetExtension(sourceFile), GltfExtension,
                StringComparison.InvariantCultureIgnoreCase);

            if (isSourceGltf) {
                // Only .gltf sources are loaded here; any other extension always goes through the
                // converter.
                var sourceGltf = glTFLoader.Interface.LoadModel(sourceFile);
                if (sourceGltf.ExtensionsUsed?.Contains("ENS_material") == true ||
                    sourceGltf.ExtensionsRequired?.Contains("ENS_buffer") == true) {
                    return sourceFile;
                }
            }

            // Defaults are filled in only after the early return, so a passed-through glTF never
            // depends on options.
            options ??= new EltadorAssetConverterOptions();

            _logger.LogInformation("Converting " + Path.GetFileName(sourceFile) + " for import");

            //We need to create a temp directory because the tool writes files even if the destination
            //model contains no textures to the directory given in the second function argument
            //including "nullTexture.png"
            var temporaryDirectory = Path.Combine(TempPath.GetTempPath(), "AssetEditor-" + Path.GetRandomFileName());
            _fileSystem.CreateDirectory(temporaryDirectory);
            _deletionQueue.AddDirectoryDeletion(temporaryDirectory);

            var argumentListExpression = GetArgumentListExpression(sourceFile, temporaryDirectory, options);
            RunConverter(argumentListExpression, cancellationToken);

            // Only top-level .gltf files count. With AccompanyingFile, the "_phys" collision file
            // is skipped so the main model is chosen; in other modes the first .gltf found is
            // taken.
            var convertedFiles = _fileSystem.EnumerateFiles(temporaryDirectory, "*.gltf", SearchOption.TopDirectoryOnly);
            var guidConvertedFile = (options.CollisionModelHandling == CollisionModelHandling.AccompanyingFile
                ? convertedFiles.FirstOrDefault(f => !IsPhysGltf(f))
                : convertedFiles.FirstOrDefault());

            if (!string.IsNullOrEmpty(guidConvertedFile) && _fileSystem.Exists(guidConvertedFile)) {
                return guidConvertedFile;
            }

            // When the source was already glTF, a failed conversion falls back to the original
            // file with a warning instead of throwing.
            if (isSourceGltf) {
                _logger.LogWarning($"Unable to convert '{sourceFile}' using original file as fallback.");
                return sourceFile;
            }

            LogErrorAndThrowConversionFailedException("Conversion failed, result gltf is missing.", sourceFile);
            return string.Empty; //Can't be reached, but compiler doesn't see that.
        }

        /// <summary>
        /// Converts the source and then builds a single-variant AssetPackage. Its one buffer holds
        /// every referenced buffer view plus, optionally, the collision mesh. Single() requires the
        /// converted glTF to have exactly one buffer; zero or several throws
        /// InvalidOperationException.
        /// </summary>
        public AssetPackage ConvertToAsset(
            string sourceFile, EltadorAssetConverterOptions? options = null,
            CancellationToken cancellationToken = default)
        {
            var convertedGltfPath = ConvertToGltf(sourceFile, options, cancellationToken);
            glTFLoader.Schema.Gltf convertedGltf;
            using (var convertedGltfStream = File.OpenRead(convertedGltfPath)) {
                convertedGltf = GltfLoader.Load(convertedGltfStream);
            }

            var convertedBufferName = convertedGltf.Buffers.Single().Uri;
            // The buffer URI may be an encoded file name. When it decodes, the stripped path is
            // what exists on disk.
            if (TextureFilenameDecoder.TryDecodeFilename(convertedBufferName, out var strippedPath)) {
                convertedBufferName = strippedPath;
            }
            var bufferSourceFile = Path.Combine(Path.GetDirectoryName(convertedGltfPath)!, convertedBufferName);
            var bufferSourceMaterials = GltfMaterialParser.GetMaterials(convertedGltf);

            // One entry per accessor, indexed like the accessors. Accessors without a bufferView
            // map to null.
            var accessorBufferViews = convertedGltf.Accessors.Select(a => AccessorToBufferView(a, convertedGltf)).ToArray();
            var meshTransforms = GltfGeometryParser.GetTransformationsByMeshIndex(convertedGltf);
            // Starts at -1 so the first Interlocked.Increment hands out index 0, giving indices 0,
            // 1, 2… in first-seen order.
            var nextBufferIndex = -1;
            var usedBufferViews = new ConcurrentDictionary<AssetBufferView, int>();
            var uvBufferViewIndices = new ConcurrentDictionary<int, bool>();

            int? CreateOrGetBufferViewIndex(int accessorIndex)
            {
                // ConcurrentDictionary.GetOrAdd may run its factory more than once under
                // contention. Each extra run would consume an index from nextBufferIndex and leave
                // gaps, so the lock ensures exactly one increment per distinct view. Accessors
                // whose views compare equal share one index.
                lock (usedBufferViews) {
                    return usedBufferViews.GetOrAdd(accessorBufferViews[accessorIndex]!,
                        _ => Interlocked.Increment(ref nextBufferIndex));
                }
            }

            int? CreateOrGetAttributeBufferViewIndex(glTFLoader.Schema.MeshPrimitive primitive, string field) =>
                primitive.Attributes.TryGetValue(field, out var accessorIndex)
                    ? CreateOrGetBufferViewIndex(accessorIndex)
                    : null;

            // Only TRIANGLES primitives become submeshes. PLINQ with AsOrdered keeps submeshes in
            // primitive order, but the buffer-view indices they receive depend on thread timing.
            var combinedMeshes = convertedGltf.Meshes.Select((gltfMesh, i) => new AssetMesh {
                Name = gltfMesh.Name,
                SubMeshes = gltfMesh.Primitives
                    .Where(p => p.Mode == glTFLoader.Schema.MeshPrimitive.ModeEnum.TRIANGLES)
                    .AsParallel()
                    .AsOrdered()
                    .Select(primitive => {
                        // MaterialIndex must fit in a short. A null material passes this check and
                        // becomes -1 below.
                        if (primitive.Material > short.MaxValue) {
                            var message =
                                $"An asset may not contain more than {short.MaxValue:g} materials.";
                            throw new ArgumentOutOfRangeException(message);
                        }

                        // Indices and POSITION are mandatory: if either is missing, .Value throws
                        // InvalidOperationException. Normals, UVs and colours stay null when
                        // absent.
                        var subMesh = new AssetSubMesh {
                            IndicesBufferViewIndex = CreateOrGetBufferViewIndex(primitive.Indices!.Value)!.Value,
                            VerticesBufferViewIndex = CreateOrGetAttributeBufferViewIndex(primitive, "POSITION")!.Value,
                            NormalsBufferViewIndex = CreateOrGetAttributeBufferViewIndex(primitive, "NORMAL"),
                            TextureCoordinatesBufferViewIndex = CreateOrGetAttributeBufferViewIndex(primitive, "TEXCOORD_0"),
                            VertexColorsBufferViewIndex = CreateOrGetAttributeBufferViewIndex(primitive, "COLOR_0"),
                            MaterialIndex = primitive.Material ?? -1
                        };

                        // Track uvBufferViewIndices so we know which buffers we need to flip on the y axis
                        if (subMesh.TextureCoordinatesBufferViewIndex.HasValue) {
                            // Marked by buffer-view index, because a view shared by several
                            // primitives is written only once and gets flipped only once.
                            uvBufferViewIndices[subMesh.TextureCoordinatesBufferViewIndex.Value] = true;
                        }

                        return subMesh;
                    })
                    .ToArray(),
                Transformation = meshTransforms[i].Values1D,
                LodLevels = ParseLodLevels(gltfMesh.Name)
            }).ToArray();

            // Unlike ConvertToGltf, options may still be null here, so each access uses ?. with
            // its own default.
            var variantId = options?.VariantId ?? Guid.NewGuid();

            BufferBuilder convertedBufferBuilder;
            using (var buffer = ReadBuffer(convertedGltf, bufferSourceFile)) {
                // Views are written in ascending index order, so the n-th block appended to the
                // builder corresponds to buffer-view index n stored in the submeshes.
                var buffers = usedBufferViews.OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key);
                var uvBuffers = new HashSet<AssetBufferView>(usedBufferViews.Where(kvp => uvBufferViewIndices.ContainsKey(kvp.Value)).Select(kvp => kvp.Key));
                convertedBufferBuilder = ConvertToBufferBuilder(buffer, buffers, uvBuffers);
            }

            // Must run after the main views are appended, because the placeholder indices are
            // computed from the builder's current data count.
            Eltador.FileFormats.AssetFormat.AssetPlaceholderMesh? placeholderMesh =
                options?.CollisionModelHandling != CollisionModelHandling.AccompanyingFile
                    ? null
                    : ExtractPhysMesh(convertedGltfPath, convertedBufferBuilder);

            // Materials are packed from the converted glTF's directory, where the converter wrote
            // its textures.
            var materialPackages = bufferSourceMaterials
                .Select(m => _materialPacker.PackMaterial(m, Path.GetDirectoryName(convertedGltfPath)!))
                .ToArray();

            // The package's buffer name is derived from the variant id, and CreateViews(0) binds
            // every view to that single buffer. The Lazy wrappers return objects that are already
            // built.
            var asset = new AssetPackage {
                Id = options?.AssetPackageId ?? Guid.NewGuid(),
                AssetDefinition = new Asset {
                    Buffers = new[] { Asset.GetSuggestedVariantBufferName(variantId), },
                    BufferViews = convertedBufferBuilder.CreateViews(0).ToArray(),
                    Variants = new[] {
                        new AssetVariant {
                            Name = DefaultVariantName,
                            Id = variantId,
                            Meshes = combinedMeshes,
                            PlaceholderMesh = placeholderMesh,
                            Transformation = (options?.Transformation ?? mat4.Identity).Values1D
                        }
                    },
                    Materials = materialPackages.Select(m => m.Filename).ToArray()
                },
                Buffers = [new(() => convertedBufferBuilder)],
                MaterialPackages = materialPackages.Select(m => new Lazy<AssetMaterialPackage>(() => m)).ToArray()
            };

            return asset;
        }


        /// <summary>
        /// Copies each view's bytes from the glTF buffer stream into an AES-128 BufferBuilder, one
        /// Append per view, in the order given. The typed append depends on the view type, and UV
        /// data is flipped.
        /// </summary>
        private BufferBuilder ConvertToBufferBuilder(
            Stream gltfBufferStream, IEnumerable<AssetBufferView> bufferViews,
            ICollection<AssetBufferView>? uvBufferViews = null)
        {
            const BufferEncryption encryption = BufferEncryption.Aes128;
            var builder = new BufferBuilder(encryption);

            foreach (var bufferView in bufferViews) {
                var isUvBuffer = uvBufferViews?.Contains(bufferView) ?? false;

                gltfBufferStream.Seek(bufferView.Offset, SeekOrigin.Begin);
                // checked throws OverflowException for views longer than int.MaxValue bytes
                // instead of wrapping.
                var buffer = new byte[checked((int)bufferView.Length)];
                gltfBufferStream.ReadExactly(buffer);

                if (bufferView.Type == BufferContentType.Int) {
                    // Element count is length divided by element size, e.g. 12 bytes give 3 ints.
                    // If the length is not a multiple of the size, BlockCopy overruns the
                    // destination and throws ArgumentException.
                    var array = new int[bufferView.Length / sizeof(int)];
                    Buffer.BlockCopy(buffer, 0, array, 0, buffer.Length);
                    builder.Append(array);
                } else if (bufferView.Type == BufferContentType.Short) {
                    var array = new short[bufferView.Length / sizeof(short)];
                    Buffer.BlockCopy(buffer, 0, array, 0, buffer.Length);
                    builder.Append(array);
                } else {
                    var floatArray = new float[bufferView.Length / sizeof(float)];
                    Buffer.BlockCopy(buffer, 0, floatArray, 0, buffer.Length);
                    switch (bufferView.Type) {
                        case BufferContentType.Float:
                            builder.Append(floatArray);
                            break;
                        case BufferContentType.Vec2_Float:
                            // For UV views only the second component is negated, e.g. (0.25, 0.75)
                            // becomes (0.25, -0.75). Other Vec2 views are copied as-is.
                            builder.Append(VectorArrayConverter.CreateVectors<vec2>(floatArray,
                                isUvBuffer ? v => v * new vec2(1, -1) : null));
                            break;
                        case BufferContentType.Vec3_Float:
                            builder.Append(VectorArrayConverter.CreateVectors<vec3>(floatArray,
                                isUvBuffer ? v => v* new vec3(1, -1, 1) : null));
                            break;
                        case BufferContentType.Vec4_Float:
                            // Four-component views are never flipped, even when marked as UV.
                            builder.Append(VectorArrayConverter.CreateVectors<vec4>(floatArray));
                            break;
                        default:
                            // Int and Short are handled above, so this is reached only by types
                            // outside the six listed.
                            throw new NotImplementedException();
                    }
                }
            }

            return builder;
        }

        /// <summary>
        /// Loads the geometry bytes fully into memory so ConvertToBufferBuilder can seek freely.
        /// The file stream is closed before returning.
        /// </summary>
        private MemoryStream ReadBuffer(glTFLoader.Schema.Gltf convertedGltf, string bufferPath)
        {
            using var bufferStream = _fileSystem.OpenRead(bufferPath);
            return new MemoryStream(GltfGeometryParser.GetGeometryBuffer(convertedGltf, bufferStream));
        }

        /// <summary>
        /// Translates a glTF accessor into the asset's view description using the referenced
        /// bufferView's offset and length. A null result means the accessor has no bufferView.
        /// </summary>
        private static AssetBufferView? AccessorToBufferView(
            glTFLoader.Schema.Accessor accessor, glTFLoader.Schema.Gltf convertedGltf)
        {
            if (!accessor.BufferView.HasValue) {
                return null;
            }

            var bufferView = convertedGltf.BufferViews[accessor.BufferView.Value];

            var bufferData = new AssetBufferView {
                BufferIndex = bufferView.Buffer,
                Offset = bufferView.ByteOffset,
                Length = bufferView.ByteLength,
                ElementCount = accessor.Count,

                Type = accessor.Type switch {
                glTFLoader.Schema.Accessor.TypeEnum.SCALAR when accessor.ComponentType == glTFLoader.Schema.Accessor.ComponentTypeEnum.FLOAT => BufferContentType.Float,
                glTFLoader.Schema.Accessor.TypeEnum.SCALAR when accessor.ComponentType == glTFLoader.Schema.Accessor.ComponentTypeEnum.UNSIGNED_INT => BufferContentType.Int,
                glTFLoader.Schema.Accessor.TypeEnum.SCALAR when accessor.ComponentType == glTFLoader.Schema.Accessor.ComponentTypeEnum.UNSIGNED_SHORT => BufferContentType.Short,
                glTFLoader.Schema.Accessor.TypeEnum.VEC2 => BufferContentType.Vec2_Float,
                glTFLoader.Schema.Accessor.TypeEnum.VEC3 => BufferContentType.Vec3_Float,
                glTFLoader.Schema.Accessor.TypeEnum.VEC4 => BufferContentType.Vec4_Float,
                _ => throw new NotSupportedException()
            },

                Min = accessor.Min?.Select(c => (double)c).ToArray(),
                Max = accessor.Max?.Select(c => (double)c).ToArray()
            };

            return bufferData;
        }

        /// <summary>
        /// Builds the command line. For example, source "a.fbx", target "T", Encrypt false,
        /// AccompanyingFile and CollapseMeshes gives "\"a.fbx\" \"T\" -e -c -p -O".
        /// </summary>
        private static string GetArgumentListExpression(
            string sourceFile, string targetDirectory, EltadorAssetConverterOptions options)
        {
            var collisionModelOption = string.Empty;
            // Only CurrentFile and AccompanyingFile add a flag; any other value adds nothing.
            switch (options.CollisionModelHandling) {
                case CollisionModelHandling.CurrentFile:
                    collisionModelOption = " -y";
                    break;
                case CollisionModelHandling.AccompanyingFile:
                    collisionModelOption = " -p";
                    break;
            }

            var optionalCollapseMeshes = options.CollapseMeshes ? " -O" : string.Empty;

            // When Encrypt is true, the empty interpolation leaves two spaces before "-c".
            return $"\"{sourceFile}\" \"{targetDirectory}\" {(options.Encrypt ? "" : "-e")} -c{collisionModelOption}{optionalCollapseMeshes}";
        }

        /// <summary>
        /// Reads the "_phys" companion of the converted glTF, e.g. "m.gltf" gives "m_phys.gltf". It
        /// merges all its triangle primitives into one world-space triangle list, appends that to
        /// the main builder, and returns null when the file is absent.
        /// </summary>
        private AssetPlaceholderMesh? ExtractPhysMesh(string convertedGltfPath, BufferBuilder bufferBuilder)
        {
            var dir = Path.GetDirectoryName(convertedGltfPath)!;
            var physGltfPath = Path.Combine(dir, Path.GetFileNameWithoutExtension(convertedGltfPath) + PhysGltfSuffix + GltfExtension);
            if (!File.Exists(physGltfPath)) {
                return null;
            }

            glTFLoader.Schema.Gltf convertedGltf;
            using (var convertedGltfStream = File.OpenRead(physGltfPath)) {
                convertedGltf = GltfLoader.Load(convertedGltfStream);
            }

            var bufferViews = convertedGltf.Accessors.Select(a => AccessorToBufferView(a, convertedGltf)).ToArray();

            var bufferPath = Path.Combine(dir, convertedGltf.Buffers.Single().Uri);
            MemoryStream buffer;
            using (var bufferStream = _fileSystem.OpenRead(Path.Combine(dir, bufferPath))) {
                buffer = new MemoryStream(GltfGeometryParser.GetGeometryBuffer(convertedGltf, bufferStream));
            }

            var meshTransforms = GltfGeometryParser.GetTransformationsByMeshIndex(convertedGltf);

            using (buffer) {
                var collisionIndices = new List<int>();
                var collisionVertices = new List<vec3>();

                for (var i = 0; i < convertedGltf.Meshes.Length; i++) {
                    foreach (var collisionMesh in convertedGltf.Meshes[i].Primitives.Where(p => p.Mode == glTFLoader.Schema.MeshPrimitive.ModeEnum.TRIANGLES)) {
                        collisionMesh.Attributes.TryGetValue("POSITION", out var positionAccessor);

                        // A temporary builder holds exactly two blocks per primitive, indices then
                        // positions, which is why DataIds[0] and DataIds[1] are read below.
                        var physBufferBuilder = ConvertToBufferBuilder(buffer, new[] {
                            bufferViews[collisionMesh.Indices!.Value]!,
                            bufferViews[positionAccessor]!
                        });

                        // Indices are shifted by the vertices already collected. If the first
                        // primitive had 4 vertices, the second primitive's index 0 becomes 4.
                        var indexOffset = collisionVertices.Count;
                        collisionIndices.AddRange(physBufferBuilder.GetData(physBufferBuilder.DataIds[0]).CastConvertible<int>().Select(j => j + indexOffset));
                        // Each vertex is moved by its own mesh's transform, so primitives from
                        // different meshes share one coordinate space.
                        collisionVertices.AddRange(physBufferBuilder.GetData<vec3>(physBufferBuilder.DataIds[1]).Select(v => v.ApplyTransform(meshTransforms[i])));
                    }
                }

                // The data count before appending is the view index of the collision indices; the
                // vertices follow at the next index.
                var physBufferBuilderIndex = bufferBuilder.DataCount;
                bufferBuilder.Append(collisionIndices.ToArray());
                bufferBuilder.Append(collisionVertices.ToArray());

                return new AssetPlaceholderMesh {
                    IndicesBufferViewIndex = physBufferBuilderIndex,
                    VerticesBufferViewIndex = physBufferBuilderIndex + 1
                };
            }
        }

        /// <summary>
        /// Runs the converter synchronously, collecting trimmed, non-blank stdout and stderr lines
        /// into one log entry. Cancellation kills the process.
        /// </summary>
        private void RunConverter(string argumentList, CancellationToken cancellationToken)
        {
            _logger.LogInformation(_converterExe + " " + argumentList);

            var outputFormatter = new StringBuilder();
            outputFormatter.AppendLine($"{Path.GetFileName(_converterExe)}:");
            outputFormatter.AppendLine();

            var startInfo = new ProcessStartInfo {
                FileName = _converterExe,
                Arguments = argumentList,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            var process = Process.Start(startInfo)!;
            // Async reading must be started before WaitForExit so the redirected pipes are drained
            // and the child cannot block on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            void OnDataReceived(object sender, DataReceivedEventArgs e)
            {
                if (!string.IsNullOrWhiteSpace(e.Data)) {
                    outputFormatter.AppendLine(e.Data.Trim());
                }
            }

            process.OutputDataReceived += OnDataReceived;
            process.ErrorDataReceived += OnDataReceived;

            try {
                // The registration is disposed when the try block ends, so a token cancelled after
                // exit no longer tries to kill the process.
                using var cancellationTokenRegistration = cancellationToken.Register(() => process.Kill());
                process.WaitForExit();

                // Other non-zero exit codes are not treated as errors here; callers detect failure
                // by the missing output file.
                if (process.ExitCode == -1) {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            finally {
                // The finally block unsubscribes and logs the collected output even when
                // cancellation throws.
                process.OutputDataReceived -= OnDataReceived;
                process.ErrorDataReceived -= OnDataReceived;
                _logger.LogInformation(outputFormatter.ToString());
            }
        }

        /// <summary>
        /// The comparison ignores case, so "M_PHYS.GLTF" is also recognised.
        /// </summary>
        private static bool IsPhysGltf(string fileName) =>
            fileName.EndsWith(PhysGltfSuffix + GltfExtension, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Reduces a mesh name's LOD range to its endpoints. A range 0 to 2 gives [0, 2], and a
        /// single level 1 gives [1] because Distinct removes the duplicate.
        /// </summary>
        private static int[] ParseLodLevels(string? meshName)
        {
            if (string.IsNullOrEmpty(meshName)) {
                return Array.Empty<int>();
            }

            // Parse out level of detail information (if the mesh name has the correct format)
            var lodLevels = GltfGeometryParser.GetLodRangeFromMeshName(meshName);
            if (!lodLevels.Any()) {
                return Array.Empty<int>();
            }

            return new[] { lodLevels.Min(), lodLevels.Max() }.Distinct().ToArray();
        }

        /// <summary>
        /// Always throws after logging, so code following a call is reached only when the preceding
        /// check passed.
        /// </summary>
        private void LogErrorAndThrowConversionFailedException(string errorMessage, string sourceFile)
        {
            var exception = new ConversionFailedException(errorMessage, sourceFile);
            _logger.LogException(exception);
            throw exception;
        }
    }
}
