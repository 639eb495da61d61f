// Stands in for DevExpress.Xpf.Bars.ICommandSourceService: named as a property type only.
namespace DevExpress.Xpf.Bars
{
    public interface ICommandSourceService
    {
    }
}
