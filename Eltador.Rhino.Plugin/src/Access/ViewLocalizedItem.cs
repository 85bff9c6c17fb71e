/*
 * Passes a view provider and resource catalog to the localized item base and takes its English
 * name from string resource 3156.
 */
using System.Windows;
using Eltador.VideoRecording;
using Rhino.UI;
using Eltador.RendererApi;

namespace Access
{
	public class ViewLocalizedItem : LocalizedItemBase<IViewProvider>
	{
		public ViewLocalizedItem(IViewProvider provider, IResourceCatalog resources)
			: base(provider, resources)
		{
		}

		public override string EnglishName => LocalizedStrings.Get(3156);
	}
}
