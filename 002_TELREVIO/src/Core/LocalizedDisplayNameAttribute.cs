using System;
using System.ComponentModel;

namespace TELREVIO.Core
{
    /// <summary>
    /// A display name read from the Strings resources by its key, in the current UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string resourceKey;

        public LocalizedDisplayNameAttribute(string resourceKey)
        {
            this.resourceKey = resourceKey;
        }

        public override string DisplayName
        {
            get { return Strings.ResourceManager.GetString(resourceKey, Strings.Culture) ?? resourceKey; }
        }
    }
}
