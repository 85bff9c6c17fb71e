/*
 * Base for light edit strategies: keeps the LightEditViewModel given at construction, so
 * subclasses can assign rebuilt lights to its EditedObject.
 */
using Eltador.Gui;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public abstract class LightEditStrategy : ObservableObject
    {
        protected LightEditStrategy(LightEditViewModel lightEditViewModel)
        {
            LightEditViewModel = lightEditViewModel;
        }

        protected LightEditViewModel LightEditViewModel { get; }
	}
}
