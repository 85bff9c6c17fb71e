/*
 * Converts custom objects (lights, sounds and external documents) to and from the attribute
 * records stored on SketchUp component definitions, and converts lights and sounds to exported
 * model content. Write turns a custom object into its serialized form and hands it to the matching
 * attribute serializer. It then replaces the definition's geometry with a proxy mesh from the
 * strategy factory for lights and sounds, or with an outline of the referenced model's bounds for
 * external documents. Read asks each attribute serializer in turn and converts the first record it
 * finds back into a custom object. Disk, linear and rectangular light lengths are stored in inches
 * and held in meters on the custom objects.
 */
using System;
using Eltador.Cad;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.Plugin.Tools;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.Plugin
{
    public class CustomObjectSerializer
    {
        /// <summary>
        /// Each attribute serializer reads and writes one kind of record on a definition. The
        /// strategy factory supplies proxy meshes, and the model loader opens external files so
        /// they can be measured.
        /// </summary>
        private readonly SerializedLightAttributesSerializer _lightAttributesSerializer;
        private readonly SerializedSoundAttributesSerializer _soundAttributesSerializer;
        private readonly SerializedExternalDocumentAttributesSerializer _externalDocumentAttributesSerializer;
        private readonly ICustomObjectStrategyFactory _customObjectStrategyFactory;
        private readonly ISketchupNativeModelLoader _nativeModelLoader;

        public CustomObjectSerializer(
            SerializedLightAttributesSerializer lightAttributesSerializer,
            SerializedSoundAttributesSerializer soundAttributesSerializer,
            SerializedExternalDocumentAttributesSerializer externalDocumentAttributesSerializer,
            ICustomObjectStrategyFactory customObjectStrategyFactory,
            ISketchupNativeModelLoader nativeModelLoader)
        {
            _lightAttributesSerializer = lightAttributesSerializer;
            _soundAttributesSerializer = soundAttributesSerializer;
            _externalDocumentAttributesSerializer = externalDocumentAttributesSerializer;
            _customObjectStrategyFactory = customObjectStrategyFactory;
            _nativeModelLoader = nativeModelLoader;
        }

        /// <summary>
        /// Lights and sounds pass through their serialized form before export. Any other custom
        /// object, ExternalDocument included, throws ArgumentOutOfRangeException.
        /// </summary>
        public Cad.ExportedWorld.ExportedModelContent ToContent(CustomObject data)
        {
            return data switch
            {
                Light light => Serialize(light).ConvertToExportedLight(),
                Sound sound => Serialize(sound).ConvertToExportedSound(),
                _ => throw new ArgumentOutOfRangeException(nameof(data), data, null)
            };
        }

        /// <summary>
        /// Attributes are written before the geometry is replaced. An unknown type reaches the
        /// default case and throws before anything on the definition has changed.
        /// </summary>
        public void Write(IComponentDefinition definition, CustomObject data)
        {
            switch (data)
            {
                case Light light:
                {
                    var serializedLight = Serialize(light);
                    _lightAttributesSerializer.WriteTo(definition, serializedLight);

                    CombinedVertexIndexBuffer buffer = _customObjectStrategyFactory.CreateStrategy(light)
                        .CreateProxyGeometry();
                    definition.Entities.ClearAndAddFaces(buffer.Vertices, buffer.Indices);
                    // Lights put the whole AllAxes set into the no-scale mask.
                    definition.Behavior.NoScaleMask = ScaleMask.AllAxes;
                    break;
                }
                case Sound sound:
                {
                    var serializedSound = Serialize(sound);
                    _soundAttributesSerializer.WriteTo(definition, serializedSound);

                    CombinedVertexIndexBuffer buffer = _customObjectStrategyFactory.CreateStrategy(sound)
                        .CreateProxyGeometry();
                    definition.Entities.ClearAndAddFaces(buffer.Vertices, buffer.Indices);
                    // Unlike lights, sounds clear the Uniform flag out of the no-scale mask, and
                    // their proxy is set to always face the camera.
                    definition.Behavior.NoScaleMask = ScaleMask.AllAxes & ~ScaleMask.Uniform;
                    definition.Behavior.AlwaysFaceCamera = true;
                    break;
                }
                case ExternalDocument externalDocument:
                {
                    var serializedExternalDocument = Serialize(externalDocument);
                    _externalDocumentAttributesSerializer.WriteTo(definition, serializedExternalDocument);
                    // External documents get no proxy mesh; their geometry is built from the
                    // bounds of the model the document points to.
                    RewriteExternalDocumentDefinition(definition, externalDocument);
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(data));
            }
        }

        /// <summary>
        /// Reads the bounds first and disposes the loaded model before editing the definition, so
        /// if loading fails the old geometry is still there. It then empties the faces and draws
        /// box edges between the two corners.
        /// </summary>
        public void RewriteExternalDocumentDefinition(IComponentDefinition definition, ExternalDocument document)
        {
            Tuple<dvec3, dvec3> GetBounds(string filename)
            {
                using (IModel model = _nativeModelLoader.LoadModel(filename))
                {
                    return model.Bounds;
                }
            }

            var (boxMin, boxMax) = GetBounds(document.Filepath);

            // Empty vertex and index arrays leave the definition with no faces, so only the box
            // edges added next remain.
            definition.Entities.ClearAndAddFaces(Array.Empty<dvec3>(), Array.Empty<int>());
            definition.Entities.AddBoundingBoxEdges(boxMin, boxMax);
        }

        /// <summary>
        /// Checks for light, sound and external-document records in that order and returns the
        /// first one present. A definition with none of them yields null, so callers must handle
        /// null for ordinary components.
        /// </summary>
        public CustomObject Read(IComponentDefinition definition)
        {
            var light = _lightAttributesSerializer.ReadFrom(definition);
            if (light != null)
            {
                return ToCustomObject(light);
            }

            var sound = _soundAttributesSerializer.ReadFrom(definition);
            if (sound != null)
            {
                return ToCustomObject(sound);
            }

            var externalDocument = _externalDocumentAttributesSerializer.ReadFrom(definition);
            if (externalDocument != null)
            {
                return ToCustomObject(externalDocument);
            }

            return null;
        }

        /// <summary>
        /// Luminosity maps to LuminousPower for disk and rectangular lights and to
        /// LuminousIntensity for the others. Stored inches become meters, so a stored length of
        /// 39.37 becomes about 1.0. An unknown record subtype throws.
        /// </summary>
        private static Light ToCustomObject(SerializedLight light)
        {
            return light switch
            {
                SerializedDiskLight diskLight => new DiskLight
                {
                    LuminousPower = diskLight.Luminosity,
                    LightSourceRadius = LengthUnitConverter.InchToMeter(diskLight.LightSourceRadius)
                },
                SerializedIesLight iesLight => new IesLight
                {
                    LuminousIntensity = iesLight.Luminosity,
                    IesFileContent = iesLight.IesData,
                    FilenameHint = iesLight.OriginalIesFile
                },
                SerializedLinearLight linearLight => new LinearLight
                {
                    LuminousIntensity = linearLight.Luminosity,
                    Length = LengthUnitConverter.InchToMeter(linearLight.Length)
                },
                SerializedPointLight pointLight => new SphericalLight
                {
                    LuminousIntensity = pointLight.Luminosity,
                    LightSourceRadius = pointLight.LightSourceRadius
                },
                SerializedRectangularLight rectangularLight => new RectangularLight
                {
                    LuminousPower = rectangularLight.Luminosity,
                    Length = LengthUnitConverter.InchToMeter(rectangularLight.Length),
                    Width = LengthUnitConverter.InchToMeter(rectangularLight.Width)
                },
                SerializedSpotLight spotLight => new SpotLight
                {
                    LuminousIntensity = spotLight.Luminosity,
                    BeamAngle = spotLight.BeamAngle
                },
                _ => throw new ArgumentOutOfRangeException(nameof(light))
            };
        }

        /// <summary>
        /// Mirrors the light ToCustomObject, turning meters back into inches; for example, a 0.5 m
        /// rectangle width is stored as about 19.69. A SphericalLight is written as a point-light
        /// record.
        /// </summary>
        private static SerializedLight Serialize(Light light)
        {
            return light switch
            {
                DiskLight diskLight => new SerializedDiskLight
                {
                    Luminosity = diskLight.LuminousPower,
                    LightSourceRadius = LengthUnitConverter.MeterToInch(diskLight.LightSourceRadius)
                },
                IesLight iesLight => new SerializedIesLight
                {
                    Luminosity = iesLight.LuminousIntensity,
                    IesData = iesLight.IesFileContent,
                    OriginalIesFile = iesLight.FilenameHint
                },
                LinearLight linearLight => new SerializedLinearLight
                {
                    Luminosity = linearLight.LuminousIntensity,
                    Length = LengthUnitConverter.MeterToInch(linearLight.Length)
                },
                RectangularLight rectangularLight => new SerializedRectangularLight
                {
                    Luminosity = rectangularLight.LuminousPower,
                    Length = LengthUnitConverter.MeterToInch(rectangularLight.Length),
                    Width = LengthUnitConverter.MeterToInch(rectangularLight.Width)
                },
                SphericalLight sphericalLight => new SerializedPointLight
                {
                    Luminosity = sphericalLight.LuminousIntensity,
                    LightSourceRadius = sphericalLight.LightSourceRadius
                },
                SpotLight spotLight => new SerializedSpotLight
                {
                    Luminosity = spotLight.LuminousIntensity,
                    BeamAngle = spotLight.BeamAngle
                },
                _ => throw new ArgumentOutOfRangeException(nameof(light))
            };
        }

        /// <summary>
        /// Sound fields map one to one; only the file path property has a different name on each
        /// side.
        /// </summary>
        private static Sound ToCustomObject(SerializedSound sound)
        {
            return new Sound
            {
                Volume = sound.Volume,
                SoundFilepath = sound.SoundFile,
                DistanceAtFullVolume = sound.DistanceAtFullVolume,
                DistanceAtZeroVolume = sound.DistanceAtZeroVolume
            };
        }

        private static SerializedSound Serialize(Sound sound)
        {
            return new SerializedSound
            {
                Volume = sound.Volume,
                SoundFile = sound.SoundFilepath,
                DistanceAtFullVolume = sound.DistanceAtFullVolume,
                DistanceAtZeroVolume = sound.DistanceAtZeroVolume
            };
        }

        /// <summary>
        /// An external document is stored as nothing but its file path string, so Read rebuilds it
        /// from that string alone.
        /// </summary>
        private static ExternalDocument ToCustomObject(string externalDocument)
        {
            return new ExternalDocument
            {
                Filepath = externalDocument
            };
        }

        private static string Serialize(ExternalDocument externalDocument)
        {
            return externalDocument.Filepath;
        }
    }
}
