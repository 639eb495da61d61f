/*
 * Two enums, each with a single connector member of value 0.
 */
namespace BeamPeek.Interfaces.DataSource
{
    public enum BeamPeekDataSourceInterfaces
    {
        CONNECTOR,
    }

    public enum BeamPeekDS_States
    {
        BP_CONNECTOR,
    }
}
