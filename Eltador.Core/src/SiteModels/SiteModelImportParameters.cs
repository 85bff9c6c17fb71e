/*
 * Holds the settings for importing site data around a geographic point: the area's centre, size
 * and rotation, a CAD model rotation, and flags choosing buildings, streets and topography. Every
 * setter goes through the base class's SetProperty. Only the properties marked DataMember take
 * part in data-contract serialization.
 */
using System;
using Eltador.SiteModels.Geocoding;
using JetBrains.Annotations;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;

namespace Eltador.SiteModels {

    /// <summary>
    /// Defines general import parameters that apply to multiple different types of meta data, like for example the geo location.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SiteModelImportParameters : EltadorObject {
        /// <summary>
        /// Field initializers give new instances this area size and turn on all three import flags.
        /// DataContractSerializer does not run constructors or initializers, so members missing
        /// from serialized data come back as zero or false.
        /// </summary>
        public static readonly Size DefaultSize = new Size(1000, 1000);
        private GeocodingPoint _currentGeoLocation;
        private GeocodingPoint? _areaCenter;
        private Size _areaSize = DefaultSize;
        private double _areaRotation;
        private double _cadModelRotation;
        private bool _importBuildings = true;
        private bool _importStreets = true;
        private bool _importTopography = true;

        public SiteModelImportParameters() {
        }

        [DataMember]
        public GeocodingPoint CurrentGeoLocation {
            get { return _currentGeoLocation; }
            set { SetProperty(ref _currentGeoLocation, value); }
        }

        [DataMember]
        public GeocodingPoint AreaCenter {
            // Until AreaCenter is set, the centre follows CurrentGeoLocation. The setter always
            // stores a value, so after the first set the centre no longer tracks the current
            // location. Serializing also writes the fallback value, and reading it back pins the
            // centre.
            get { return _areaCenter ?? _currentGeoLocation; }
            set { SetProperty(ref _areaCenter, value); }
        }

        [DataMember]
        public Size AreaSize {
            get { return _areaSize; }
            set { SetProperty(ref _areaSize, value); }
        }

        [DataMember]
        public double AreaRotation {
            get { return _areaRotation; }
            set { SetProperty(ref _areaRotation, value); }
        }

        [DataMember]
        public double CadModelRotation {
            get { return _cadModelRotation; }
            set { SetProperty(ref _cadModelRotation, value); }
        }

        [DataMember]
        public bool ImportBuildings {
            get { return _importBuildings; }
            set { SetProperty(ref _importBuildings, value); }
        }

        [DataMember]
        public bool ImportStreets {
            get { return _importStreets; }
            set { SetProperty(ref _importStreets, value); }
        }

        [DataMember]
        public bool ImportTopography {
            get { return _importTopography; }
            set { SetProperty(ref _importTopography, value); }
        }

        /// <summary>
        /// A fresh instance returns true, since all three flags start as true. It returns false
        /// only when all three are cleared.
        /// </summary>
        public bool AnyImportOptionEnabled() {
            return ImportBuildings || ImportStreets || ImportTopography;
        }
    }
}
