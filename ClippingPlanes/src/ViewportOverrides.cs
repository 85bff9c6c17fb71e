/*
 * Keeps two nullable viewport values, a field of view and a two-point perspective flag, both null
 * until set. Each public setter passes its backing field, the new value and a key from Strings to
 * SetProperty and discards the returned result.
 */
using System.ComponentModel;
using Eltador.RendererApi;

namespace ClippingPlanes
{
    public class ViewportOverrides : IProjectContext, IViewportSettings, INotifyPropertyChanged
    {
        private double? overwrittenFieldOfView;
        public double? OverwrittenFieldOfView 
        {
            get 
            {
                return overwrittenFieldOfView;
            }
            
            set 
            {
                var result = SetProperty(ref overwrittenFieldOfView, value, Strings.Get(2198));
            }
        }

        private bool? overwrittenTwoPointPerspective;
        public bool? OverwrittenTwoPointPerspective
        {
            get
            {
                return overwrittenTwoPointPerspective;
            }

            set
            {
                var result = SetProperty(ref overwrittenTwoPointPerspective, value, Strings.Get(2243));
            }
        }
    }
}
