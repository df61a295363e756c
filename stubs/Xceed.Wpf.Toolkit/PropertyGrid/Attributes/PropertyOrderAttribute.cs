// Stand-in for the Extended WPF Toolkit's PropertyGrid attributes (Xceed.Wpf.Toolkit; outside code
// that no package registry here serves): places a property among the others of its category.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        /// <summary>
        /// Within a category, rows go by Order (0 for properties without the attribute), then by name.
        /// </summary>
        public int Order { get; private set; }
    }
}
