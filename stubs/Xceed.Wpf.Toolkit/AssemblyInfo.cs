// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit; outside code that no package registry
// here serves): maps the toolkit's XAML namespace onto the two CLR namespaces the program's XAML
// takes controls from.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]
