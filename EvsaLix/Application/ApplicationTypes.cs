namespace EvsaLix.Application
{
    public enum ApplicationTypes
    {
        Undefined,
        BeamPeek
    }
}
