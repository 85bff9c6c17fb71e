using System.Windows;

// The controls' default styles (DefaultStyleKey overrides) and the theme's component resource keys
// are looked up in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
