// Stand-in for the Extended WPF Toolkit's PropertyGrid attributes (Xceed.Wpf.Toolkit; outside code
// that no package registry here serves): the program names this namespace, and no property uses
// the attribute.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PropertyOrderAttribute : Attribute
    {
    }
}
