/*
 * Loads a theme assembly by name and finds its Identifier type, throwing if that type is missing.
 * It prepares a DynamicResources dictionary per thread and collects every Type used as a
 * ComponentResourceKey resource id in the theme's Generic.xaml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Eltador.Core.Gui;

internal class ThemeDefinition
{
    /// <summary>
    /// Each thread gets its own dictionary, loaded from the pack URI the first time that thread
    /// reads DynamicResources.
    /// </summary>
    private readonly ThreadLocal<ResourceDictionary> _dynamicResources;

    public Type   Identifier     { get; }

    public ResourceDictionary   DynamicResources    => _dynamicResources.Value;
    public HashSet<Type>        Types               { get; }

    
    public ThemeDefinition(string themeAssemblyName)
    {
        Assembly themeAssembly = Assembly.Load(themeAssemblyName);
        Identifier = themeAssembly.GetType(themeAssemblyName + ".Identifier", true)!;

        _dynamicResources = new ThreadLocal<ResourceDictionary>(() => new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/{themeAssemblyName};component/DynamicResources.xaml")
        });

        var dictionary = new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/{themeAssemblyName};component/Themes/Generic.xaml")
        };

        // Reads the keys of Generic.xaml and of its directly merged dictionaries only; deeper
        // nested merges are not scanned. Keys whose ResourceId is not a Type are dropped.
        Types = GetTypeKeys(dictionary)
               .Concat(dictionary.MergedDictionaries.SelectMany(GetTypeKeys))
               .Select(k => k.ResourceId)
               .OfType<Type>()
               .ToHashSet();
    }

    private static IEnumerable<ComponentResourceKey> GetTypeKeys(ResourceDictionary dictionary) => dictionary.Keys.OfType<ComponentResourceKey>();
}
