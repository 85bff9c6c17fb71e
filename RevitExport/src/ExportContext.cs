/*
 * Holds one process-wide instance of each of six export services in static fields, exposed through
 * plain get/set properties so other files can reach them unqualified with using static. Every
 * field starts null and nothing here assigns one, so a property must be set before it is read.
 * There is no locking, and a later set replaces the instance for every caller.
 */
namespace RevitExport
{
    public static class ExportContext
    {
        private static IAssetExporter assets;
        private static IFaceExporter faces;
        private static IPlaneFactory planes;
        private static IViewCategoryVisibility views;
        private static ISharedParameterFactory parameters;
        private static IProjectLocationExporter projectLocations;

        public static IAssetExporter Assets
        {
            get { return assets; }
            set { assets = value; }
        }

        public static IFaceExporter Faces
        {
            get { return faces; }
            set { faces = value; }
        }

        public static IPlaneFactory Planes
        {
            get { return planes; }
            set { planes = value; }
        }

        public static IViewCategoryVisibility Views
        {
            get { return views; }
            set { views = value; }
        }

        public static ISharedParameterFactory Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        public static IProjectLocationExporter ProjectLocations
        {
            get { return projectLocations; }
            set { projectLocations = value; }
        }
    }
}
