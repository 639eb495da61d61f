// Stands in for DevExpress.XtraPrinting.ImageExportOptions: the image export settings a chart export reads.
namespace DevExpress.XtraPrinting
{
    public class ImageExportOptions
    {
        /// <summary>
        /// Dots per inch of the exported image.
        /// </summary>
        public int Resolution { get; set; }

        public TextRenderingMode TextRenderingMode { get; set; }
    }
}
