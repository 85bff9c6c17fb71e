using System;
using System.Runtime.Serialization;
using System.Windows;
using Eltador.SiteContext.Geocoding;

namespace Eltador.SiteContext
{
    /// <summary>
    /// What a site context import covers: the location, the area around it and which kinds of
    /// data are imported. Every change is announced.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SiteContextImportParameters : ObservableObject
    {
        /// <summary>
        /// Area size used until one is set: 1000 by 1000.
        /// </summary>
        public static readonly Size DefaultAreaSize = new Size(1000, 1000);

        private GeocodingPoint _currentGeoLocation;
        private GeocodingPoint? _areaCenter;
        private Size _areaSize = DefaultAreaSize;
        private double _areaRotation;
        private double _cadModelRotation;
        private bool _importBuildings = true;
        private bool _importStreets = true;
        private bool _importTopography = true;

        [DataMember]
        public GeocodingPoint CurrentGeoLocation
        {
            get => _currentGeoLocation;
            set => SetProperty(ref _currentGeoLocation, value);
        }

        /// <summary>
        /// The current location until an area center is set.
        /// </summary>
        [DataMember]
        public GeocodingPoint AreaCenter
        {
            get => _areaCenter ?? _currentGeoLocation;
            set => SetProperty(ref _areaCenter, value);
        }

        [DataMember]
        public Size AreaSize
        {
            get => _areaSize;
            set => SetProperty(ref _areaSize, value);
        }

        [DataMember]
        public double AreaRotation
        {
            get => _areaRotation;
            set => SetProperty(ref _areaRotation, value);
        }

        [DataMember]
        public double CadModelRotation
        {
            get => _cadModelRotation;
            set => SetProperty(ref _cadModelRotation, value);
        }

        [DataMember]
        public bool ImportBuildings
        {
            get => _importBuildings;
            set => SetProperty(ref _importBuildings, value);
        }

        [DataMember]
        public bool ImportStreets
        {
            get => _importStreets;
            set => SetProperty(ref _importStreets, value);
        }

        [DataMember]
        public bool ImportTopography
        {
            get => _importTopography;
            set => SetProperty(ref _importTopography, value);
        }

        /// <summary>
        /// False only when buildings, streets and topography are all off.
        /// </summary>
        public bool AnyImportOptionsEnabled()
        {
            return ImportBuildings || ImportStreets || ImportTopography;
        }
    }
}
