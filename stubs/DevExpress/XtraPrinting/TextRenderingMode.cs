// Stands in for DevExpress.XtraPrinting.TextRenderingMode: how text is drawn in an exported image.
namespace DevExpress.XtraPrinting
{
    public enum TextRenderingMode
    {
        ClearTypeGridFit
    }
}
