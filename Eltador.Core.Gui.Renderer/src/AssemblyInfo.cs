using System.Windows;

// The theme's component resource keys (owner type Identifier) are looked up in this assembly's
// Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
