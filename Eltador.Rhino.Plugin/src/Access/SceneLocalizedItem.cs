/*
 * Passes a scene provider and resource catalog to the localized item base and takes its English
 * name from string resource 3117.
 */
using System.Windows;
using Eltador.VideoRecording;
using Rhino.UI;
using Eltador.RendererApi;

namespace Access
{
	public class SceneLocalizedItem : LocalizedItemBase<ISceneProvider>
	{
		public SceneLocalizedItem(ISceneProvider provider, IResourceCatalog resources)
			: base(provider, resources)
		{
		}

		public override string EnglishName => LocalizedStrings.Get(3117);
	}
}
