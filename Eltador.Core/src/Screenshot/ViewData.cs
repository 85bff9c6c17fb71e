/*
 * Mutable holder for a view's camera, section plane, settings, sun position and location, plus an
 * optional sun time override. Every property starts unset.
 */
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.RendererApi;

namespace Eltador.Screenshot
{
	public class ViewData
	{
		public ViewData()
		{
		}

		public Camera Camera { get; set; }
		public SectionPlane SectionPlane { get; set; }
		public SettingsData Settings { get; set; }
		
		public SunPosition SunAndLocation { get; set; }
		public EltadorAPI.TimeData? SunOverride { get; set; }
	}
}
