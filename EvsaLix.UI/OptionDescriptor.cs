namespace EvsaLix.UI
{
    /// <summary>
    /// One choice offered to the user: the value, and the name and description shown for it.
    /// </summary>
    public class OptionDescriptor<T>
    {
        public OptionDescriptor(T option, string name, string description = null)
        {
            Option = option;
            Name = name;
            Description = description;
        }

        public T Option { get; }

        public string Name { get; }

        public string Description { get; }

        public override string ToString() => Name;
    }
}
