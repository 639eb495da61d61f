// Stands in for DevExpress.Utils.Svg.SvgImage, an SVG image kept as a resource (only named as a
// resource type; no member is called).
namespace DevExpress.Utils.Svg
{
    public class SvgImage
    {
    }
}
