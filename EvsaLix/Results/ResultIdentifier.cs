namespace EvsaLix.Results
{
    /// <summary>
    /// Names one result; the name is the key the result is stored and looked up under.
    /// </summary>
    public class ResultIdentifier
    {
        public ResultIdentifier(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
