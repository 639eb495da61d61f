using System;

namespace EvsaLix.UI.Shell.Composition
{
    /// <summary>
    /// An attribute found on an assembly and the type it names.
    /// </summary>
    public sealed class AttributeTypePair<TAttribute> where TAttribute : Attribute
    {
        public AttributeTypePair(TAttribute attribute, Type type)
        {
            Attribute = attribute ?? throw new ArgumentNullException(nameof(attribute));
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public TAttribute Attribute { get; }

        public Type Type { get; }
    }
}
