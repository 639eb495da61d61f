namespace EvsaLix.Application
{
    /// <summary>
    /// The applications of the product family, which enable features and panels.
    /// </summary>
    public enum ApplicationTypes
    {
    }
}
