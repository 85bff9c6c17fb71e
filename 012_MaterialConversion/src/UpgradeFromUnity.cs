using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Eltador.RendererApi;
using Eltador.Revit.RevitApi;

using GlmSharp;

using Unity;

namespace MaterialConversion
{
    /// <summary>
    /// Reads sound settings from the parameters of a family.
    /// </summary>
    public class SoundParameterReader
    {
        private const string SoundFileParameterName = "Soundfile";
        private const string VolumeParameterName = "Volume";

        private const string FullDistanceParameterName = "Full Volume Distance";
        private const string ZeroDistanceParameterName = "Zero Volume Distance";

        private readonly PathResolver _revitFileName;

        public SoundParameterReader(PathResolver revitFileName)
        {
            _revitFileName = revitFileName;
        }

        public SoundSettings ReadSoundParameters( Document doc, ParameterMap familyParams)
        {
            if( !familyParams.Contains( SoundFileParameterName ) )
            {
                return null;
            }

            var soundInfo = SoundSettings.Create();

            // The sound file path is made relative to the document path when possible; otherwise
            // the raw parameter value is kept.
            var soundFile = familyParams[ SoundFileParameterName ].AsString();

            if( _revitFileName.TryRelativize(
                soundFile ,
                doc.PathName ,
                out var relativeSoundFilePath ) )
            {
                soundInfo.SoundFile = relativeSoundFilePath;
            }
            else
            {
                soundInfo.SoundFile = soundFile;
            }

            if( familyParams.Contains( VolumeParameterName ) )
            {
                var volume = familyParams[ VolumeParameterName ].AsInteger();
                // Volume is capped at 100. Zero and negative values are ignored and leave the
                // default from SoundSettings.Create in place.
                if( volume > 100 )
                {
                    soundInfo.Volume = 100;
                }
                else if( volume > 0 )
                {
                    soundInfo.Volume = volume;
                }
            }

            if( familyParams.Contains( FullDistanceParameterName ) )
            {
                var value = familyParams[ FullDistanceParameterName ].AsDouble();
                // Distances at or below float.Epsilon, including zero and negative values, are
                // ignored and leave the defaults in place.
                if( value > float.Epsilon )
                {
                    soundInfo.DistanceAtFullVolume = value;
                }
            }

            if( familyParams.Contains( ZeroDistanceParameterName ) )
            {
                var value = familyParams[ ZeroDistanceParameterName ].AsDouble();
                if( value > float.Epsilon )
                {
                    soundInfo.DistanceAtZeroVolume = value;
                }
            }

            return soundInfo;
        }
    }

    /// <summary>
    /// Converts site and shadow settings into sun positions.
    /// </summary>
    public class SunPositionConverter
    {
        private readonly Logger _logger;

        public SunPositionConverter(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Create sun position information for the given site location.
        /// </summary>
        /// <param name="location">The site location to create the sun position for.</param>
        /// <returns>A sun position built from the geographic location of the site.</returns>
        public SunPosition ConvertSiteLocation( SiteLocation location )
        {
            var lightInfo = new
                GeoLocation
                {
                    Latitude = location.Latitude ,
                    Longitude = location.Longitude ,
                    NorthAngle = GetNorthAngle( location.Document.ActiveProjectLocation ) ,
                    LocalTime = new DateTimeOffset( DateTime.MinValue + TimeSpan.FromHours( Math.Max( 0, location.TimeZone ) ), TimeSpan.FromHours( location.TimeZone ) )
                };
            return lightInfo;
        }

        public SunPosition ConvertSunAndShadow( SunAndShadowSettings settings )
        {
            if (settings is null)
            {
                return null;
            }

            var northAngle = GetNorthAngle( settings.Document.ActiveProjectLocation );
            switch( settings.SunAndShadowType )
            {
                // In lighting mode the sun is given directly by angles, and only the azimuth is
                // corrected by the project's north angle.
                case SunAndShadowType.Lighting:
                {
                    return new
                        SunAngles
                        {
                            Azimuth = settings.Azimuth + northAngle,
                            Altitude = settings.Altitude
                        };
                }
                default:
                {
                    // One hour is added to the time zone offset when daylight saving is in use,
                    // e.g. time zone +1 with DST gives an offset of +2 hours. The frame time is
                    // taken as UTC and expressed at this offset.
                    var local = new DateTimeOffset( DateTime.SpecifyKind( settings.ActiveFrameTime , DateTimeKind.Utc ) ).ToOffset( TimeSpan.FromHours( settings.TimeZone + ( settings.UsesDST ? 1 : 0 ) ) );
                    var lightInfo = new
                        GeoLocation
                        {
                            Longitude = settings.Longitude ,
                            Latitude = settings.Latitude ,
                            NorthAngle = northAngle ,
                            LocalTime = local
                        };
                    return lightInfo;
                }
            }
        }

        public float GetNorthAngle( ProjectLocation location )
        {
            if (location is null)
            {
                return 0.0f;
            }

            // Any failure while reading the project position is logged and treated as a north
            // angle of 0, so the sun conversion never fails on this step.
            try
            {
                return (float)GeometryHelpers.ProjectLocations.GetProjectPosition( location, XYZ.Zero ).Angle;
            }
            catch( Exception exception )
            {
                Log2.Log( _logger, exception, "Error in retrieving north angle.", LogLevel.Error );
                return 0.0f;
            }
        }

        public XYZ ComputeSunDirection( SunAndShadowSettings settings, float northAngle )
        {
            XYZ baseUp = XYZ.BasisY;
            double elevation = settings.Altitude;
            // The elevation rotation about X is applied before the azimuth rotation about Z, so
            // the tilt is set first and then swung around the vertical axis; swapping the two
            // changes the result.
            XYZ temp = Transform.CreateRotation( XYZ.BasisX, elevation ).OfVector( baseUp );

            double azimuth = settings.Azimuth;
            // Azimuth and north angle are subtracted from a full turn, turning a
            // clockwise-from-north azimuth into a counter-clockwise rotation about Z. Example:
            // azimuth 0 and north angle 0 give 2π, a full turn, so the vector keeps the direction
            // set by the elevation step.
            double revitDefinedNorthAngle = ( 2.0 * Math.PI ) - azimuth - northAngle;
            XYZ finallySunDirection = Transform.CreateRotation( XYZ.BasisZ, revitDefinedNorthAngle ).OfVector( temp );

            return finallySunDirection;
        }
    }

    public class MaterialTextureMapper
    {
        private readonly IAssetCatalog _assetCatalog;

        public MaterialTextureMapper( IAssetCatalog assetCatalog )
        {
            _assetCatalog = assetCatalog;
        }

        public bool TryMapTexture( Material revitMaterial , out TextureSlotParams paramLocation )
        {
            paramLocation = TextureSlotParams.Empty;
            var extentParam = revitMaterial.get_Parameter( BuiltInParameter.ALL_MODEL_TYPE_COMMENTS );
            if( extentParam.HasValue )
            {
                var extent = extentParam.AsString();
                if( !string.IsNullOrWhiteSpace( extent ))
                {
                    if( TryParseTextureSpec( extent, out var fileAndOffsetData ) )
                    {
                        paramLocation.File = fileAndOffsetData.fileName;
                        paramLocation.Transformation = MatrixFactory.CalculateMatrix( fileAndOffsetData.widthScale, fileAndOffsetData.heightScale, AngleConverter.ToRadians( fileAndOffsetData.rotationAngleInDeg ) );
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Try to parse a revit texture definition field and extract a file name and a transformation matrix.
        /// </summary>
        /// <param name="raw">The raw texture definition string provided by Revit.</param>
        /// <param name="result">The resulting data consisting of a file name, a width and a height scale and a rotation angle in degrees.</param>
        /// <returns>True if the revit field could be parsed and names a valid file.</returns>
        internal bool TryParseTextureSpec( string raw, out (string fileName, double widthScale, double heightScale, double rotationAngleInDeg) result )
        {
            result = (null, 0 ,0, 0);
            // Multiline lets ^ match at the start of any line, so the spec may sit on any line of
            // the comment field; only the first |...| block is read. Example: "Wood
            // panels\n|oak.jpg; 2,5; 1.5; 90|".
            var matcher = new Regex( @"^\|([^|]*)\|" , RegexOptions.Multiline | RegexOptions.IgnoreCase );
            var match = matcher.Match( raw );
            if( !match.Success )
            {
                if( match.Groups.Count < 2 )
                {
                    return false;
                }
            }

            // Empty entries are dropped before numbering, so "a.jpg;;2" puts "2" at index 1
            // (width), not index 2.
            var texInfo = match.Groups[ 1 ].Value.Split( new[] { ";" } , StringSplitOptions.RemoveEmptyEntries );
            if( !texInfo.Any() )
            {
                return false;
            }

            // Entries are keyed by position: 0 file name, 1 width scale, 2 height scale, 3
            // rotation in degrees; anything past index 3 is ignored.
            var indexer = 0;
            var extents = texInfo.ToDictionary(
                entry => indexer++ ,
                entry => entry.Trim() );

            var fileName = extents[ 0 ];
            // The trimmed file name must be accepted by the asset catalog, otherwise the whole
            // spec is rejected even if the scales parse.
            if( !_assetCatalog.TryBuildFileName( fileName ) )
            {
                return false;
            }

            // Missing or unparsable width and height fall back to 1, so a spec holding only a file
            // name still succeeds with no scaling.
            var widthScale = 1.0d;
            if( extents.TryGetValue( 1 , out var rawWidth ) )
            {
                if (TryParseDouble(rawWidth , out var parsedWidth) )
                {
                    widthScale = parsedWidth;
                }
            }

            var heightScale = 1.0d;
            if( extents.TryGetValue( 2 , out var rawHeight ) )
            {
                if (TryParseDouble(rawHeight, out var parsedHeight))
                {
                    heightScale = parsedHeight;
                }
            }

            // Rotation is read as a whole number; "45.5" fails int parsing and leaves the rotation
            // at 0 rather than rejecting the spec.
            var rotationAngle = 0;
            if( extents.TryGetValue( 3 , out var rawRotationAngle ) )
            {
                if (int.TryParse(rawRotationAngle, out var parsedRotation))
                {
                    rotationAngle = parsedRotation;
                }
            }

            result = (fileName, widthScale, heightScale, rotationAngle);
            return true;
        }

        /// <summary>
        /// Try decimal parsing first with the current culture and then with invariant culture.
        /// </summary>
        /// <param name="raw">The string to parse.</param>
        /// <param name="result">The result of parsing, double.NaN if no parsing could be made.</param>
        /// <returns>True if a parsing was successful.</returns>
        private static bool TryParseDouble( string raw , out double result )
        {
            // AllowDecimalPoint permits no sign or thousands separator, so "-1" or "1,000" fail in
            // both cultures. The current culture is tried first, so under a culture using a comma
            // as decimal separator "2,5" gives 2.5, while "2.5" fails there and is then read by
            // the invariant culture as 2.5.
            if( double.TryParse( raw , NumberStyles.AllowDecimalPoint , NumberFormatInfo.CurrentInfo , out result ) ||
                double.TryParse( raw , NumberStyles.AllowDecimalPoint , CultureInfo.InvariantCulture , out result ) )
            {
                return true;
            }

            result = double.NaN;
            return false;
        }
    }

    /// <summary>
    /// Reads asset information stored in family parameters.
    /// </summary>
    public class FamilyAssetReader
    {
        public const string AssetIdParameter = "EltadorAssetId";
        public const string AssetSourceParameter = "EltadorAssetSource";
        public const string HeightParameter = "EltadorHeight";
        public const string NativeAssetHeightParameter = "EltadorNativeAssetHeight";

        public FamilyAssetReader()
        {
        }

        public bool TryReadAssetId( FamilySymbol familySymbol , out ( Guid , AssetSourceType ) baseAssetInfo )
        {
            baseAssetInfo = default;
            // The GUID is parsed straight into the first tuple field, so a failed parse leaves it
            // as Guid.Empty and the method returns false.
            if( familySymbol.TryGetStringParameter( AssetIdParameter , out var rawAssetIdValue ) && Guid.TryParse( rawAssetIdValue, out baseAssetInfo.Item1 ) )
            {
                if( familySymbol.TryGetStringParameter( AssetSourceParameter, out var rawAssetSourceValue ) )
                {
                    // An unknown source string leaves the default enum value, but the read still
                    // succeeds as long as the id parses as a GUID.
                    Enum.TryParse( rawAssetSourceValue , out baseAssetInfo.Item2 );
                }
                return true;
            }

            return false;
        }

        public dmat4 BuildTransform( dmat4 baseTransform , FamilySymbol familySymbol , Element familyInstance )
        {
            var scale = 1.0;

            if( familySymbol.TryGetParameter(HeightParameter, out var desiredHeightParam) )
            {
                if (TryGetHeigthFromParameter(familySymbol, familyInstance, out var nativeHeightParameter))
                {
                    var desiredHeight = desiredHeightParam.AsDouble();
                    var nativeHeight = nativeHeightParameter.AsDouble();
                    // The scale is desired height over native height, e.g. native 2.0 and desired
                    // 4.0 give 2.0. Zero or negative results and NaN (0/0) fall back to 1; a
                    // native height of 0 with a positive desired height gives +Infinity, which
                    // passes this check.
                    scale = (desiredHeight / nativeHeight);
                    if (scale <= 0d || double.IsNaN(scale))
                    {
                        scale = 1d;
                    }
                }
            }

            // The middle matrix swaps axes between the model's Z-up frame and a Y-up frame (X
            // stays, Y maps to -Z, Z maps to Y). Multiplication order matters: scale applies
            // first, then the axis swap, then the base transform.
            return baseTransform * new dmat4(dvec3.UnitX, dvec3.UnitZ, -dvec3.UnitY) * dmat4.Scale(LengthConverter.ToDouble(scale));
        }

        private bool TryGetHeigthFromParameter(FamilySymbol familySymbol, Element familyInstance, out Parameter nativeHeightParameter)
        {
            // An instance-level native height takes priority over the family's built-in height
            // parameter.
            nativeHeightParameter = familyInstance.LookupParameter( NativeAssetHeightParameter );
            if( nativeHeightParameter != null )
            {
                return true;
            }

            nativeHeightParameter = familySymbol.get_Parameter( BuiltInParameter.FAMILY_HEIGHT_PARAM );
            if( nativeHeightParameter != null )
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Basic constants and access methods for manipulating family parameters.
    /// </summary>
    public static class FamilyParameterExtensions
    {
        /// <summary>
        /// Search a family parameter with the provided name.
        /// </summary>
        /// <param name="familyManager">The family manager instance holding all the family parameters.</param>
        /// <param name="targetParameterName">The name of the parameter for which to search for.</param>
        /// <param name="targetParameter">The resulting parameter data.</param>
        /// <returns>True if the parameter name could be retrieved from the family parameter definition.</returns>
        public static bool TryGetFamilyParameter( this FamilyManager familyManager, string targetParameterName, out FamilyParameter targetParameter )
        {
            var parameters = familyManager.GetParameters();
            // The first parameter whose definition name matches exactly and case-sensitively wins.
            // Parameters with no definition are skipped.
            targetParameter = parameters.FirstOrDefault( familyParameter => familyParameter.Definition?.Name == targetParameterName );
            return targetParameter != null;
        }
    }

    /// <summary>
    /// Basic wrappers around element parameter collections.
    /// </summary>
    public static class ElementParameterExtensions
    {
        /// <summary>
        /// Try to read a string value from a parameter of a family symbol.
        /// </summary>
        /// <param name="familySymbol">A family symbol holding the parameter.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="result">The string value if found, null otherwise.</param>
        /// <returns>True if a parameter with a value could be found.</returns>
        public static bool TryGetStringParameter( this FamilySymbol familySymbol, string parameterName, out string result )
        {
            if( familySymbol.TryGetParameter( parameterName, out var parameter ) )
            {
                // A parameter that exists but has no value counts as not found.
                if( parameter?.HasValue == true )
                {
                    result = parameter.AsString();
                    return true;
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Try to retrieve a parameter by name.
        /// </summary>
        /// <param name="familySymbol">A family symbol holding the parameter.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="parameter">A valid parameter if found any, null otherwise.</param>
        /// <returns>True if the parameter could be found.</returns>
        public static bool TryGetParameter( this FamilySymbol familySymbol, string parameterName, out Parameter parameter  )
        {
            var parameters = familySymbol.GetParameters( parameterName );
            // When several parameters share the name, only the first one returned is used.
            parameter = parameters.FirstOrDefault();
            return parameter != null;
        }
    }

    /// <summary>
    /// Used to wire core objects to code abstractions.
    /// </summary>
    public class ContainerRegistrar
    {
        public ContainerRegistrar() {}

        public void RegisterTypes( IUnityContainer dependencyContainer )
        {
            ContainerExtensions.RegisterSingleton<IEnvironment, HostInfo>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IConfiguration, DefaultConfiguration>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IAssetCatalog2, AssetCatalog>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<ExternalWorkflowBase, PlacementWorkflow>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<EventSourceBase, AsyncEventRaiser>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<EventSourceBaseTwo, AsyncNotifier>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<FeedbackDialog, ApplicationWatcher>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<ModalDialog, EventRaiser>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IRenderService, ViewRenderService>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IDocumentRegistry, IHostRunner>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IEmbeddedDataStore, EmbeddedDataStore>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IViewCatalog, IStartupService>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IHostStarter, ServiceContainer>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IApplicationHost, LinkedPathProvider>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IRevitVersionInfo, RevitVersionGuard>(dependencyContainer);
            // These two are registered as plain types rather than singletons, so each resolve
            // creates a new instance.
            dependencyContainer.RegisterType<IPathProvider, PathProvider>();
            dependencyContainer.RegisterType<IAssetCatalog, FileAssetCatalog>();
            ContainerExtensions.RegisterSingleton<ITaskScheduler, DefaultTaskScheduler>(dependencyContainer);
            dependencyContainer.RegisterSingleton<FolderWatcher>();
            // IApplicationHost is registered again with the same mapping; the later registration
            // replaces the earlier one.
            ContainerExtensions.RegisterSingleton<IApplicationHost, LinkedPathProvider>(dependencyContainer);
            dependencyContainer.RegisterSingleton<ViewSyncController>();
            dependencyContainer.RegisterSingleton<ActivityCounter>();
            // DecalElement is registered separately for two interfaces, so each interface resolves
            // to its own singleton instance rather than one shared object.
            ContainerExtensions.RegisterSingleton<IDecalOwner, DecalElement>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IDecalSource, DecalElement>(dependencyContainer);
            ContainerExtensions.RegisterSingleton<IMaterialCache, MaterialCache>(dependencyContainer);
            dependencyContainer.RegisterSingleton<SoundPlacer>();
        }
    }
}
