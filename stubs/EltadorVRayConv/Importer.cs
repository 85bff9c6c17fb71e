// Stands in for EltadorVRayConv.Importer, the V-Ray scene conversion library's entry point that VrsceneExporter
// feeds (settings, materials, meshes, nodes, lights, section planes). This replacement collects what it is handed
// as V-Ray plugin blocks and writes them as a .vrscene text file or string; it renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EltadorVRayConv
{
    public sealed class Importer : IDisposable
    {
        /// <summary>Half the width of the strip a linear light is written as, in scene units.</summary>
        private const float LinearLightHalfWidth = 0.005f;
        private const float WaterIor = 1.333f;

        private readonly EngineExportInfo _exportInfo;
        private readonly List<PluginBlock> _settingsBlocks = new List<PluginBlock>();
        private readonly List<PluginBlock> _sceneBlocks = new List<PluginBlock>();
        private readonly HashSet<string> _names = new HashSet<string>(StringComparer.Ordinal);
        private readonly List<string> _lookComments = new List<string>();
        private bool _disposed;

        public Importer(EngineExportInfo exportInfo)
        {
            _exportInfo = exportInfo ?? new EngineExportInfo();
        }

        /// <summary>
        /// Sets the scene-wide plugins (units, output, sampling, camera, sun, environment). A second call replaces the
        /// first.
        /// </summary>
        public void ImportSceneSettings(SceneSettings settings, SceneFiles files)
        {
            ThrowIfDisposed();
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            _settingsBlocks.Clear();
            _lookComments.Clear();

            Settings("SettingsUnitsInfo", "settings_units")
                .Set("meter_scale", settings.MetersScale)
                .Set("photometric_scale", settings.PhotometricScale)
                .Set("scene_upDir", settings.SceneUpDir);
            Settings("SettingsOutput", "settings_output")
                .Set("img_width", settings.OutputWidth)
                .Set("img_height", settings.OutputHeight);
            // Progressive sampling is type 3, bucket (adaptive) sampling type 1; a final image samples finer.
            Settings("SettingsImageSampler", "settings_image_sampler")
                .Set("type", settings.Progressive ? 3 : 1);
            Settings("SettingsDMCSampler", "settings_dmc_sampler")
                .Set("adaptive_threshold", settings.QualitySettings == QualityLevel.Final ? 0.005f : 0.01f);

            var orthographic = settings.CameraProjection == CameraProjectionMode.Orthographic;
            Settings("RenderView", "render_view")
                .Set("transform", settings.CameraTransform)
                .Set("fov", settings.FieldOfView)
                .Set("orthographic", orthographic)
                .Set("orthographicWidth", settings.OrthographicWidth);
            Settings("CameraPhysical", "camera_physical")
                .Set("specify_fov", true)
                .Set("fov", settings.FieldOfView)
                .Set("lens_shift", settings.VerticalOffset)
                .Set("exposure", settings.NoExposure ? 0 : 1)
                .Set("vignetting", settings.VignetteIntensity)
                .Set("use_dof", !orthographic && settings.DofStrength > 0f);

            Settings("SunLight", "sun")
                .Set("transform", settings.SunTransform)
                .Set("intensity_multiplier", settings.SunPower)
                .Set("enabled", true);

            var environment = Settings("SettingsEnvironment", "settings_environment");
            var horizon = HorizonTexture(settings, files);
            if (horizon == null)
            {
                Settings("TexSky", "sky").Set("sun", new PluginRef("sun"));
                horizon = new PluginRef("sky");
            }
            if (settings.HorizonWhiteBackground)
            {
                environment.Set("bg_color", ApiColor.White);
            }
            else
            {
                environment.Set("bg_tex", horizon);
            }
            environment.Set("gi_tex", horizon);
            environment.Set("reflect_tex", horizon);

            if (settings.UseEnironmentFog)
            {
                Settings("EnvironmentFog", "environment_fog")
                    .Set("density", settings.FogDensity)
                    .Set("height", settings.FogHeight);
                environment.Set("environment_volume", new ValueList(new object[] { new PluginRef("environment_fog") }));
            }

            if (settings.ExportRenderElements)
            {
                Settings("RenderChannelZDepth", "render_channel_zdepth")
                    .Set("name", "ZDepth")
                    .Set("depth_white", settings.DepthRangeOutput);
                Settings("RenderChannelColor", "render_channel_background")
                    .Set("name", "Background");
            }

            // The look settings have no V-Ray plugin of their own; they travel as comments for whoever reads the file.
            _lookComments.Add($"look: auto_exposure={settings.AutoExposureON} exposure_brightness={settings.ExposureBrightness} light_brightness={settings.LightBrightness} color_temperature={settings.ColorTemperature} saturation={settings.Saturation} tonemap_highlights={settings.TonemapHighlights}");
            _lookComments.Add($"sky: shadow_sharpness={settings.ShadowSharpness} cloud_density={settings.CloudDensity} cloud_variety={settings.CloudVariety} cloud_cirrus={settings.CloudCirrusAmount} cloud_offset=({settings.CloudX}, {settings.CloudY})");
            _lookComments.Add($"style: rendering_style={settings.RenderingStyle} polystyrol_transmission={settings.PolystyrolTransmission} outline_thickness={settings.OutlineThinckness} dof_strength={settings.DofStrength} raw_textures={settings.ForceRawTextures}");
        }

        private PluginRef HorizonTexture(SceneSettings settings, SceneFiles files)
        {
            if (settings.HorizonSource == HorizonSource.Horizon_None || string.IsNullOrEmpty(files?.HorizonFile))
            {
                return null;
            }

            string mapping = "spherical";
            if (settings.HorizonSource == HorizonSource.Horizon_Skybox)
            {
                mapping = settings.SkyboxType switch
                {
                    SkyboxType.SkyBox_Cubemap => "cubic",
                    SkyboxType.SkyBox_Dome => "angular",
                    _ => "spherical",
                };
            }

            var angle = settings.HorizonRotation * Math.PI / 180.0;
            var (cos, sin) = ((float)Math.Cos(angle), (float)Math.Sin(angle));
            Settings("BitmapBuffer", "horizon_bitmap").Set("file", new FileRef(files.HorizonFile));
            Settings("UVWGenEnvironment", "horizon_uvw")
                .Set("mapping_type", mapping)
                .Set("uvw_matrix", new ApiMatrix { m00 = cos, m02 = -sin, m11 = 1f, m20 = sin, m22 = cos });
            var n = settings.BrightnessNormalization;
            Settings("TexBitmap", "horizon_tex")
                .Set("bitmap", new PluginRef("horizon_bitmap"))
                .Set("uvwgen", new PluginRef("horizon_uvw"))
                .Set("color_mult", new AColor(new ApiColor { r = n, g = n, b = n, a = 1f }));
            return new PluginRef("horizon_tex");
        }

        /// <summary>
        /// Writes a material as a VRayMtl BRDF wrapped in a single-BRDF material named <paramref name="name"/>.
        /// Returns 0 on success, 1 when the name is empty or taken, 2 when there is no material.
        /// </summary>
        public int ImportMaterial(string name, Material material, string description)
        {
            ThrowIfDisposed();
            if (string.IsNullOrEmpty(name) || _names.Contains(name))
            {
                return 1;
            }
            if (material == null)
            {
                return 2;
            }

            var brdf = new PluginBlock("BRDFVRayMtl", name + "_brdf");
            var textures = material.Textures;
            var diffuse = TextureBlock(name, "diffuse", textures[(int)MaterialTextures.Texture_Diffuse]);
            brdf.Set("diffuse", diffuse != null ? diffuse : new AColor(material.AlbedoColor with { a = 1f }));

            var mask = TextureBlock(name, "mask", textures[(int)MaterialTextures.Texture_Mask]);
            var transparency = 1f - material.Opacity;
            brdf.Set("opacity", mask != null ? mask with { Output = "out_intensity" } : (object)(transparency > 0f && !material.IsSolidGlass && material.Refraction <= 0f ? material.Opacity : 1f));

            brdf.Set("reflect", new ApiColor { r = material.Specular, g = material.Specular, b = material.Specular });
            brdf.Set("option_use_roughness", true);
            var roughness = TextureBlock(name, "roughness", textures[(int)MaterialTextures.Texture_Roughness]);
            brdf.Set("reflect_glossiness", roughness != null ? roughness with { Output = "out_intensity" } : (object)material.Roughness);
            brdf.Set("metalness", material.Metallic);

            if (material.MaterialType == MaterialType.Water)
            {
                brdf.Set("refract", material.WaterColor with { a = 1f });
                brdf.Set("refract_ior", WaterIor);
            }
            else if (transparency > 0f && (material.IsSolidGlass || material.Refraction > 0f))
            {
                // Transparency goes through refraction, tinted; thin glass is thin-walled.
                var tint = material.TintColor;
                brdf.Set("refract", new ApiColor { r = tint.r * transparency, g = tint.g * transparency, b = tint.b * transparency });
                brdf.Set("refract_ior", material.Refraction > 0f ? material.Refraction : 1f);
                brdf.Set("refract_thin_walled", !material.IsSolidGlass);
            }

            var emissive = material.EmissiveColor;
            if (emissive.a > 0f)
            {
                brdf.Set("self_illumination", new ApiColor { r = emissive.r * emissive.a, g = emissive.g * emissive.a, b = emissive.b * emissive.a });
            }
            if (material.MaterialType == MaterialType.Clearcoat)
            {
                brdf.Set("coat_amount", 1f);
            }

            var bump = TextureBlock(name, "bump", textures[(int)MaterialTextures.Texture_Bump]);
            if (bump != null)
            {
                var isNormalMap = material.BumpMapType?.ToString().Contains("normal", StringComparison.OrdinalIgnoreCase) == true;
                brdf.Set("bump_map", bump);
                brdf.Set("bump_amount", material.BumpAmount);
                brdf.Set("bump_type", isNormalMap ? 1 : 0);
            }

            Add(brdf);
            var comment = $"{description} (type={material.MaterialType}, image_fade={material.ImageFade}";
            comment += material.MaterialType switch
            {
                MaterialType.Water => $", wave_scale={material.WaveScale})",
                MaterialType.Grass => $", grass_density={material.GrassDensity}, grass_height={material.GrassHeight}, grass_height_variation={material.GrassHeightVariation})",
                _ => ")",
            };
            Add(new PluginBlock("MtlSingleBRDF", name, comment)
                .Set("brdf", new PluginRef(brdf.Name))
                .Set("double_sided", material.DoubleSided));
            return 0;
        }

        private PluginRef TextureBlock(string material, string slot, Texture texture)
        {
            if (texture == null || !texture.IsDefined)
            {
                return null;
            }

            var baseName = $"{material}_{slot}";
            Add(new PluginBlock("BitmapBuffer", baseName + "_bitmap").Set("file", new FileRef(texture.Filepath)));
            Add(new PluginBlock("UVWGenChannel", baseName + "_uvw")
                .Set("uvw_channel", 0)
                .Set("uvw_transform", new ApiTransform { Matrix = texture.Transformation }));
            var b = texture.Brightness;
            Add(new PluginBlock("TexBitmap", baseName)
                .Set("bitmap", new PluginRef(baseName + "_bitmap"))
                .Set("uvwgen", new PluginRef(baseName + "_uvw"))
                .Set("invert", texture.IsInverted)
                .Set("color_mult", new AColor(new ApiColor { r = b, g = b, b = b, a = 1f })));
            return new PluginRef(baseName);
        }

        /// <summary>A multi-material: sub-material ids[i] is materials[i]; count must match both lists.</summary>
        public void CreateMtlMult(string name, int[] ids, string[] materials, int count)
        {
            ThrowIfDisposed();
            if (ids == null || materials == null || ids.Length != count || materials.Length != count)
            {
                throw new ArgumentException($"Multi-material '{name}' needs {count} ids and {count} materials.");
            }
            Add(new PluginBlock("MtlMulti", name)
                .Set("mtls_list", new ValueList(materials.Select(m => (object)new PluginRef(m)).ToArray()))
                .Set("ids_list", ids));
        }

        public void CreateMesh(string name, Mesh mesh)
        {
            ThrowIfDisposed();
            if (mesh?.Vertices == null || mesh.Faces == null)
            {
                throw new ArgumentException($"Mesh '{name}' has no vertices or faces.");
            }
            if (mesh.Faces.Length % 3 != 0 || mesh.Faces.Any(i => i < 0 || i >= mesh.Vertices.Length))
            {
                throw new ArgumentException($"Mesh '{name}' has a face index outside its {mesh.Vertices.Length} vertices.");
            }

            var block = new PluginBlock("GeomStaticMesh", name)
                .Set("vertices", mesh.Vertices)
                .Set("faces", mesh.Faces);
            if (mesh.Normals is { Length: > 0 })
            {
                block.Set("normals", mesh.Normals).Set("faceNormals", mesh.FacesNormals);
            }
            if (mesh.UV0 is { Length: > 0 })
            {
                block.Set("map_channels", new MapChannel(0, mesh.UV0, mesh.FacesUVs ?? mesh.Faces));
            }
            if (mesh.FacesMtl is { Length: > 0 })
            {
                block.Set("face_mtlIDs", mesh.FacesMtl);
            }
            Add(block);
        }

        /// <summary>An instance of a mesh; a null material leaves the renderer's default.</summary>
        public void CreateNode(string name, string geometry, string material, ApiTransform transform, string sceneName = null)
        {
            ThrowIfDisposed();
            var block = new PluginBlock("Node", name)
                .Set("transform", transform)
                .Set("geometry", new PluginRef(geometry));
            if (!string.IsNullOrEmpty(material))
            {
                block.Set("material", new PluginRef(material));
            }
            if (!string.IsNullOrEmpty(sceneName))
            {
                block.Set("scene_name", new ValueList(new object[] { sceneName }));
            }
            block.Set("visible", true);
            Add(block);
        }

        public void CreateSectionPlane(string name, ApiTransform transform)
        {
            ThrowIfDisposed();
            Add(new PluginBlock("VRayClipper", name)
                .Set("enabled", true)
                .Set("affect_light", true)
                .Set("transform", transform));
        }

        public void ImportLightPoint(string name, LightPoint light) =>
            AddLight(light.Radius > 0f ? "LightSphere" : "LightOmni", name, light)
                .Set("radius", light.Radius > 0f ? light.Radius : null);

        public void ImportLightSpot(string name, LightSpot light) =>
            AddLight("LightSpot", name, light).Set("coneAngle", light.ConeAngle);

        public void ImportLightLinear(string name, LightLinear light) =>
            AddLight("LightRectangle", name, light, "linear light as a thin strip")
                .Set("u_size", light.Length / 2f)
                .Set("v_size", LinearLightHalfWidth);

        public void ImportLightRect(string name, LightRectangle light) =>
            AddLight("LightRectangle", name, light)
                .Set("is_disc", light.IsDisc)
                .Set("u_size", light.USize)
                .Set("v_size", light.IsDisc ? light.USize : light.VSize);

        public void ImportLightIES(string name, LightIES light)
        {
            if (string.IsNullOrEmpty(light.IESFile))
            {
                AddLight("LightOmni", name, light, "IES light without a profile");
                return;
            }
            AddLight("LightIES", name, light).Set("ies_file", new FileRef(light.IESFile));
        }

        /// <summary>
        /// A light with a host distribution and shape: with an IES profile it is an IES light; else a spot
        /// distribution is a spot, and the shape picks a rectangle, disc, strip or sphere.
        /// </summary>
        public void ImportLightComplex(string name, LightComplex light)
        {
            var comment = $"complex light: distribution={light.Distribution}, shape={light.Shape}";
            if (!string.IsNullOrEmpty(light.IESFile))
            {
                AddLight("LightIES", name, light, comment).Set("ies_file", new FileRef(light.IESFile));
                return;
            }
            if (Is(light.Distribution, "spot"))
            {
                AddLight("LightSpot", name, light, comment).Set("coneAngle", light.BeamAngle);
                return;
            }
            if (Is(light.Shape, "rect") || Is(light.Shape, "line"))
            {
                AddLight("LightRectangle", name, light, comment)
                    .Set("u_size", light.ShapeParam1)
                    .Set("v_size", Is(light.Shape, "line") ? LinearLightHalfWidth : light.ShapeParam2);
                return;
            }
            if (Is(light.Shape, "circle"))
            {
                AddLight("LightRectangle", name, light, comment).Set("is_disc", true).Set("u_size", light.ShapeParam1).Set("v_size", light.ShapeParam1);
                return;
            }
            if (light.ShapeParam1 > 0f)
            {
                AddLight("LightSphere", name, light, comment).Set("radius", light.ShapeParam1);
                return;
            }
            AddLight("LightOmni", name, light, comment);
        }

        private static bool Is(Enum value, string name) => string.Equals(value?.ToString(), name, StringComparison.OrdinalIgnoreCase);

        private PluginBlock AddLight(string type, string name, LightBase light, string comment = null)
        {
            ThrowIfDisposed();
            var block = new PluginBlock(type, name, comment)
                .Set("enabled", true)
                .Set("transform", light.Transform)
                .Set("color", light.Color)
                .Set("intensity", light.Intensity);
            Add(block);
            return block;
        }

        /// <summary>
        /// Writes the scene to <paramref name="path"/>. With <paramref name="copyRelatedFiles"/>, every file the scene
        /// points at (textures, IES profiles, horizon) is copied into a folder beside it and referenced there.
        /// </summary>
        public void ExportToFile(string path, bool copyRelatedFiles, bool hexLists)
        {
            ThrowIfDisposed();
            var fullPath = Path.GetFullPath(path);
            var directory = Path.GetDirectoryName(fullPath);
            Directory.CreateDirectory(directory);

            Func<string, string> mapFile = p => p;
            if (copyRelatedFiles)
            {
                var folderName = Path.GetFileNameWithoutExtension(fullPath) + "_files";
                var copied = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                mapFile = source =>
                {
                    if (string.IsNullOrEmpty(source) || !File.Exists(source))
                    {
                        return source;
                    }
                    if (!copied.TryGetValue(Path.GetFullPath(source), out var relative))
                    {
                        // Same file names from different folders get a number in front.
                        var fileName = Path.GetFileName(source);
                        relative = folderName + "/" + fileName;
                        for (var n = 1; copied.ContainsValue(relative); n++)
                        {
                            relative = $"{folderName}/{n}_{fileName}";
                        }
                        Directory.CreateDirectory(Path.Combine(directory, folderName));
                        File.Copy(source, Path.Combine(directory, relative), true);
                        copied[Path.GetFullPath(source)] = relative;
                    }
                    return relative;
                };
            }

            File.WriteAllText(fullPath, Write(hexLists, mapFile), new UTF8Encoding(false));
        }

        public ExportResult ExportToString(bool hexLists)
        {
            ThrowIfDisposed();
            return new ExportResult { VRaySceneString = Write(hexLists, p => p) };
        }

        private string Write(bool hexLists, Func<string, string> mapFile)
        {
            var header = new List<string>
            {
                "V-Ray scene",
                $"engine={_exportInfo.EngineType} exporter={_exportInfo.ExporterVersion} host={_exportInfo.HostAppName} {_exportInfo.HostAppVersion}",
            };
            header.AddRange(_lookComments);
            return SceneText.Write(header, _settingsBlocks.Concat(_sceneBlocks), hexLists, mapFile);
        }

        private PluginBlock Settings(string type, string name)
        {
            var block = new PluginBlock(type, name);
            _settingsBlocks.Add(block);
            return block;
        }

        private void Add(PluginBlock block)
        {
            if (!_names.Add(block.Name))
            {
                throw new ArgumentException($"A plugin named '{block.Name}' is already in the scene.");
            }
            _sceneBlocks.Add(block);
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(Importer));
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _settingsBlocks.Clear();
            _sceneBlocks.Clear();
            _names.Clear();
        }
    }
}
