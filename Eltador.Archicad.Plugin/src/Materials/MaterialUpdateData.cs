/*
 * Works out which texture files a material update brings in by comparing a new material with its
 * previous version, if any. The constructor runs the comparison once. Each material is reduced to
 * its albedo, height, roughness and transparency settings. Each channel's new texture is then
 * resolved, with embedded image bytes swapped for a path in the texture cache, and the channel is
 * judged changed or not. Textures of changed channels are collected by file path in
 * UniqueTextures. Albedo is handled first because the other channels compare their embedded bytes
 * against the resolved diffuse texture.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials
{
    public class MaterialUpdateData
    {
        private readonly IMaterialFileLocatorSession _fileLocatorSession;
        /// <summary>
        /// Resolved texture per channel, filled through out parameters during construction whether
        /// or not the channel counts as changed; _newDiffuseTexture is also read by the later
        /// channels.
        /// </summary>
        private Texture _newDiffuseTexture;
        private ImageTexture _newHeightTexture;
        private ImageTexture _newRoughnessTexture;
        private ImageTexture _newTransparencyTexture;

        public int Index { get; }

        public Material NewData { get; }

        public bool IsNew { get; set; }

        /// <summary>
        /// Keyed by file path, and a path seen twice keeps the first texture: when albedo and
        /// roughness both use "a.jpg", only the albedo texture is stored. Channels whose texture
        /// has no file path, such as a removed one, add nothing.
        /// </summary>
        public Dictionary<string, Texture> UniqueTextures { get; } = new Dictionary<string, Texture>();

        public MaterialUpdateData(
            IMaterialFileLocatorSession fileLocatorSession,
            int index,
            Material newData,
            Material oldData = null)
        {
            _fileLocatorSession = fileLocatorSession;
            Index = index;
            NewData = newData;
            // Runs before IsNew is set; with a null oldData all old textures are null, so an
            // absent channel never counts as changed.
            FindTextureSourceChanges(oldData);
            IsNew = oldData is null;
        }

        /// <summary>
        /// Returns the image's own file path, or for a video its thumbnail's file path; textures
        /// backed by embedded bytes, and null, yield null.
        /// </summary>
        internal static string GetTexturePath(Texture texture)
        {
            FilepathTextureSource fileSource = GetFilepathTextureSource(texture) ?? GetThumbnailFilepathTextureSource(texture);
            return fileSource?.Filepath;
        }

        internal static FilepathTextureSource GetFilepathTextureSource(Texture texture)
        {
            return (texture as ImageTexture)?.ImageSource as FilepathTextureSource;
        }

        internal static FilepathTextureSource GetThumbnailFilepathTextureSource(Texture texture)
        {
            return (texture as VideoTexture)?.ThumbnailSource as FilepathTextureSource;
        }

        private void FindTextureSourceChanges(Material oldData)
        {
            // Adds only textures whose path is not null and not yet in UniqueTextures.
            void CollectChangedTexture(Texture texture, Func<Texture, string> texturePathGetter)
            {
                string path = texturePathGetter(texture);
                if (path != null && !UniqueTextures.ContainsKey(path))
                {
                    UniqueTextures.Add(path, texture);
                }
            }

            // Water materials and null map to no settings, so all their channels are treated as
            // having no texture; e.g. replacing a textured default material with water reports
            // each old channel as changed with a null texture, which CollectChangedTexture then
            // skips.
            SettingsWithTextures newData = GetSettingsWithTextures(NewData);
            SettingsWithTextures oldDataWithTextures = GetSettingsWithTextures(oldData);

            Texture oldAlbedoTexture = oldDataWithTextures?.AlbedoSettings.GetTexture();
            Texture newAlbedoTexture = newData?.AlbedoSettings?.GetTexture();
            // Must run before the other channels, because IsTextureChanged reads the
            // _newDiffuseTexture set here.
            if (IsAlbedoTextureChanged(newAlbedoTexture, oldAlbedoTexture, out _newDiffuseTexture))
            {
                CollectChangedTexture(_newDiffuseTexture, GetTexturePath);
            }

            ImageTexture oldHeightTexture = oldDataWithTextures?.HeightSettings.GetTexture();
            ImageTexture newHeightTexture = newData?.HeightSettings?.GetTexture();
            if (IsTextureChanged(newHeightTexture, oldHeightTexture, out _newHeightTexture))
            {
                CollectChangedTexture(_newHeightTexture, GetTexturePath);
            }


            ImageTexture oldRoughnessTexture = oldDataWithTextures?.RoughnessSettings.GetTexture();
            ImageTexture newRoughnessTexture = newData?.RoughnessSettings?.GetTexture();
            if (IsTextureChanged(newRoughnessTexture, oldRoughnessTexture, out _newRoughnessTexture))
            {
                CollectChangedTexture(_newRoughnessTexture, GetTexturePath);
            }

            ImageTexture oldTransparencyTexture = oldDataWithTextures?.TransparencySettings.GetTexture();
            ImageTexture newTransparencyTexture = newData?.TransparencySettings?.GetTexture();
            if (IsTextureChanged(newTransparencyTexture, oldTransparencyTexture, out _newTransparencyTexture))
            {
                CollectChangedTexture(_newTransparencyTexture, GetTexturePath);
            }
        }

        /// <summary>
        /// Dispatches on the new texture's kind; a removed texture counts as changed only if there
        /// was an old one, and any texture type other than image or video throws.
        /// </summary>
        private bool IsAlbedoTextureChanged(Texture newTexture, Texture oldTexture, out Texture texture)
        {
            switch (newTexture)
            {
                case ImageTexture imageTexture:
                    return IsAlbedoImageTextureChanged(imageTexture, oldTexture, out texture);
                case VideoTexture videoTexture:
                    return IsVideoTextureChanged(videoTexture, oldTexture, out texture);
                case null:
                    texture = null;
                    return oldTexture is not null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newTexture));
            }
        }

        /// <summary>
        /// Embedded bytes are redirected to the texture cache and reported unchanged; a file path
        /// is taken as is and always reported changed, without comparing it to the old texture; a
        /// missing image source counts as changed only if an old texture existed.
        /// </summary>
        private bool IsAlbedoImageTextureChanged(ImageTexture newTexture, Texture oldTexture, out Texture texture)
        {
            switch (newTexture?.ImageSource)
            {
                case FileContentTextureSource fileContentTextureSource:
                    texture = ResolveFromCache(fileContentTextureSource);
                    return false;
                case FilepathTextureSource filepathTextureSource:
                    texture = newTexture;
                    return true;
                case null:
                    texture = null;
                    return oldTexture is not null;
                default:
                    throw new ArgumentOutOfRangeException(newTexture.ImageSource.GetType().ToString());
            }
        }

        /// <summary>
        /// Always returns a fresh VideoTexture carrying the new transformation and video source,
        /// with its thumbnail resolved. It counts as changed when the old texture was not a video
        /// or the video file path differs; otherwise only the thumbnail decides.
        /// </summary>
        private bool IsVideoTextureChanged(VideoTexture newTexture, Texture oldTexture, out Texture texture)
        {
            if (!(oldTexture is VideoTexture oldVideoTexture))
            {
                texture = new VideoTexture
                {
                    Transformation = newTexture.Transformation,
                    VideoSource = newTexture.VideoSource,
                    ThumbnailSource = ResolveThumbnailSource(newTexture.ThumbnailSource, null).newThumb,
                };

                return true;
            }
            
            // A different video file means a change whatever the thumbnail is; the thumbnail is
            // still resolved so the texture has a path.
            if (newTexture.VideoSource.Filepath != oldVideoTexture.VideoSource.Filepath)
            {
                texture = new VideoTexture
                {
                    Transformation = newTexture.Transformation,
                    VideoSource = newTexture.VideoSource,
                    ThumbnailSource = ResolveThumbnailSource(newTexture.ThumbnailSource, oldVideoTexture.ThumbnailSource).newThumb,
                };
                return true;
            }

            var (newThumbnailTexture, hasUpdate) = ResolveThumbnailSource(newTexture.ThumbnailSource, oldVideoTexture.ThumbnailSource);
            texture = new VideoTexture
            {
                Transformation = newTexture.Transformation,
                VideoSource = newTexture.VideoSource,
                ThumbnailSource = newThumbnailTexture,
            };

            return hasUpdate;
        }

        /// <summary>
        /// Same rules as for albedo images, except that embedded bytes go through the overload that
        /// checks them against the diffuse texture.
        /// </summary>
        private bool IsTextureChanged(ImageTexture newTexture, Texture oldTexture, out ImageTexture texture)
        {
            switch (newTexture?.ImageSource)
            {
                case FileContentTextureSource fileContentTextureSource:
                    return IsTextureChanged(fileContentTextureSource, _newDiffuseTexture, out texture);
                case FilepathTextureSource _:
                    texture = newTexture;
                    return true;
                case null:
                    texture = null;
                    return oldTexture is not null;
                default:
                    throw new ArgumentOutOfRangeException(newTexture.ImageSource.GetType().ToString());
            }
        }

        /// <summary>
        /// If the resolved diffuse texture is an image whose source holds embedded bytes identical
        /// to this channel's bytes, the channel takes the cached path derived from the albedo
        /// source and reports a change; in every other case it takes the cached path for its own
        /// bytes and reports no change.
        /// </summary>
        private bool IsTextureChanged(FileContentTextureSource newTextureSource, Texture newDiffuseTexture, out ImageTexture texture)
        {
            FileContentTextureSource albedoTextureSource = newDiffuseTexture is ImageTexture diffuseImageTexture
                ? diffuseImageTexture.ImageSource as FileContentTextureSource
                : null;

            if (IsUseAlbedoTexture(newTextureSource, albedoTextureSource))
            {
                texture = ResolveFromCache(albedoTextureSource);
                return true;
            }

            texture = ResolveFromCache(newTextureSource);
            return false;

            bool IsUseAlbedoTexture(FileContentTextureSource newTexture, FileContentTextureSource albedoTexture)
            {
                // Compares the two contents byte by byte; a null albedo source never matches.
                return albedoTexture != null && newTexture.Content.AsSpan().SequenceEqual(albedoTexture.Content);
            }
        }
        
        /// <summary>
        /// The cached texture gets an ImplicitTransformation, so any transformation on the embedded
        /// texture is not carried over.
        /// </summary>
        private ImageTexture ResolveFromCache(FileContentTextureSource textureSource)
        {
            return new ImageTexture
            {
                Transformation = new ImplicitTransformation(),
                ImageSource = ResolveSourceFromCache(textureSource),
            };
        }

        private FilepathTextureSource ResolveSourceFromCache(FileContentTextureSource textureSource)
        {
            return new FilepathTextureSource()
            {
                Filepath = GetCachedTexturePath(textureSource),
            };
        }
        
        /// <summary>
        /// Path.GetFileNameWithoutExtension drops both the directory and the extension of the hint,
        /// so "wood/oak.png" is looked up in the cache as "oak".
        /// </summary>
        private PathString GetCachedTexturePath(FileContentTextureSource fileContentTextureSource)
        {
            // HACK: Need to strip off any extension. Some user provide name.png instead of just name
            return _fileLocatorSession.TextureCache.GetTexturePath(Path.GetFileNameWithoutExtension(fileContentTextureSource?.FilenameHint));
        }

        /// <summary>
        /// Embedded thumbnail bytes resolve to a cache path and are not an update; a file path
        /// thumbnail always is; a removed thumbnail is an update only if an old one existed; other
        /// source types throw.
        /// </summary>
        private (TextureSource newThumb, bool hasUpdate) ResolveThumbnailSource(TextureSource newThumbnail, TextureSource oldThumbnail)
        {
            return newThumbnail switch
            {
                FileContentTextureSource fileContentTextureSource => (ResolveSourceFromCache(fileContentTextureSource), false),
                FilepathTextureSource _ => (newThumbnail, true),
                null => (null, oldThumbnail is not null),
                _ => throw new ArgumentOutOfRangeException(newThumbnail.GetType().ToString()),
            };
        }
        
        /// <summary>
        /// Only default, foliage and self-illuminated materials expose a transparency channel;
        /// roughness is null when the material has no reflection settings. Any material type not
        /// listed throws.
        /// </summary>
        private SettingsWithTextures GetSettingsWithTextures(Material material)
        {
            return material switch
            {
                CarpetMaterial carpetSettings => new SettingsWithTextures
                {
                    AlbedoSettings = carpetSettings.Albedo,
                    HeightSettings = carpetSettings.Height,
                    RoughnessSettings = carpetSettings.Reflection?.Roughness,
                },
                ClearcoatMaterial clearcoatSettings => new SettingsWithTextures
                {
                    AlbedoSettings = clearcoatSettings.Albedo,
                    HeightSettings = clearcoatSettings.Height,
                    RoughnessSettings = clearcoatSettings.Reflection?.Roughness,
                },
                DefaultMaterial defaultSettings => new SettingsWithTextures
                {
                    AlbedoSettings = defaultSettings.Albedo,
                    HeightSettings = defaultSettings.Height,
                    RoughnessSettings = defaultSettings.Reflection?.Roughness,
                    TransparencySettings = defaultSettings.Transparency,
                },
                FoliageMaterial foliageSettings => new SettingsWithTextures
                {
                    AlbedoSettings = foliageSettings.Albedo,
                    HeightSettings = foliageSettings.Height,
                    RoughnessSettings = foliageSettings.Reflection?.Roughness,
                    TransparencySettings = foliageSettings.Transparency,
                },
                GrassMaterial grassSettings => new SettingsWithTextures
                {
                    AlbedoSettings = grassSettings.Albedo,
                    HeightSettings = grassSettings.Height,
                    RoughnessSettings = grassSettings.Reflection?.Roughness,
                },
                SelfIlluminatedMaterial iluminatedSettings => new SettingsWithTextures
                {
                    AlbedoSettings = iluminatedSettings.Albedo,
                    HeightSettings = iluminatedSettings.Height,
                    RoughnessSettings = iluminatedSettings.Reflection?.Roughness,
                    TransparencySettings = iluminatedSettings.Transparency,
                },
                WaterMaterial _ => null,
                null => null,
                _ => throw new ArgumentOutOfRangeException(nameof(material)),
            };
        }

        /// <summary>
        /// Holds the texture-bearing settings of one material; channels a material lacks stay null.
        /// </summary>
        private class SettingsWithTextures
        {
            public AlbedoSettings AlbedoSettings;
            public HeightSettings HeightSettings;
            public RoughnessSettings RoughnessSettings;
            public TransparencySettings TransparencySettings;
        }
    }
}
