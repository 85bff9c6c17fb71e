/*
 * A loading window whose constructor first fills its dependencies through the injector, then
 * builds its background and logo images from absolute file paths under the renderer texture
 * directories, and only then loads its XAML.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Eltador.EltadorSettings;
using Eltador.Gui;
using Eltador.Gui.Bootstrapping;
using Eltador.IO;
using Unity;

namespace Eltador.ContentTooling.Common.Gui;

public partial class DebugViewportLoadingWindow : InteropWindow
{
	private IApplicationDirectories _applicationDirectories;

	private RendererResourcesUpdater _rendererResourcesUpdater;

	public BitmapImage BackgroundImage { get; }

	public BitmapImage ForegroundImage { get; }

	[InjectionMethod]
	public void SetupDependencies(IApplicationDirectories applicationDirectories, RendererResourcesUpdater rendererResourcesUpdater)
	{
		_applicationDirectories = applicationDirectories;
		_rendererResourcesUpdater = rendererResourcesUpdater;
	}

	public DebugViewportLoadingWindow()
	{
		// Must run first, because the image paths below read the fields that SetupDependencies
		// fills.
		DependencyInjector.InjectDependencies(this);
		BackgroundImage = new BitmapImage(new Uri(Path.Combine(_applicationDirectories.PathToRendererTextures, "Eltador", "Common", "loadingscreen_background.png"), UriKind.Absolute));
		ForegroundImage = new BitmapImage(new Uri(Path.Combine(_rendererResourcesUpdater.TextureOutputPath, "Common", "eltador_logo_loading.png"), UriKind.Absolute));
		// Both images are get-only and raise no change notification, so they are assigned before
		// the XAML content is loaded.
		InitializeComponent();
	}
}
