using System.Reflection;
using System.Windows;

[assembly: AssemblyVersion("5.2.1.0")]
// The controls' default styles are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
