using System;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Names, on an assembly, a loader that an on-demand UI builder loads when the attribute
    /// matches what is current (e.g. the connected data source).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public abstract class OnDemandRibbonUILoaderAttribute : Attribute
    {
        protected OnDemandRibbonUILoaderAttribute(Type loaderType)
        {
            LoaderType = loaderType ?? throw new ArgumentNullException(nameof(loaderType));
            if (!typeof(IUILoaderElement).IsAssignableFrom(loaderType))
            {
                throw new ArgumentException($"The type {loaderType} is not a UI loader.", nameof(loaderType));
            }
        }

        public Type LoaderType { get; }
    }
}
