using System;
using System.Resources;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Tool tips from a resource: the string named by the key is the header, the string named
    /// key + "_tooltip" the description; a key with neither has no tool tip.
    /// </summary>
    public class ResourceToolTipBuilder : IToolTipBuilder
    {
        private const string DescriptionSuffix = "_tooltip";
        private readonly ResourceManager _resourceManager;

        public ResourceToolTipBuilder(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager ?? throw new ArgumentNullException(nameof(resourceManager));
        }

        public ContextualToolTip BuildToolTip(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            var header = GetString(key);
            var description = GetString(key + DescriptionSuffix);
            if (header == null && description == null) return null;
            return new ContextualToolTip
            {
                Header = new Lazy<string>(() => header ?? key),
                Description = new Lazy<string>(() => description)
            };
        }

        private string GetString(string name)
        {
            try
            {
                return _resourceManager.GetString(name);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
