// Part of the stand-in for DevExpress XtraReports: lays a report's data out on A4 pages with
// PDFsharp (not a DevExpress type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.XtraReports.UI
{
    internal sealed class PdfReportWriter : IDisposable
    {
        private const double Margin = 40;
        private const double LineHeight = 14;
        private const double FontSize = 10;
        private const double TitleSize = 14;

        private static readonly object FontLock = new object();

        private readonly PdfDocument _document = new PdfDocument();
        private readonly XFont _font;
        private readonly XFont _boldFont;
        private readonly XFont _titleFont;
        private readonly List<IDisposable> _images = new List<IDisposable>();
        private PdfPage _page;
        private XGraphics _graphics;
        private double _y;

        public PdfReportWriter()
        {
            // PDFsharp's font resolver is global, so it is set only once, under the lock, and a
            // resolver that is already set is kept.
            lock (FontLock)
            {
                // The fonts PDFsharp carries (Segoe WP), so a report is written the same on every
                // system, whatever fonts it has.
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new EmbeddedFontResolver();
                }
            }

            _font = new XFont(EmbeddedFontResolver.FamilyName, FontSize, XFontStyleEx.Regular);
            _boldFont = new XFont(EmbeddedFontResolver.FamilyName, FontSize, XFontStyleEx.Bold);
            _titleFont = new XFont(EmbeddedFontResolver.FamilyName, TitleSize, XFontStyleEx.Bold);
            NewPage();
        }

        private double Width => _page.Width.Point - 2 * Margin;

        public void Write(XtraReport report)
        {
            if (!string.IsNullOrEmpty(report.DisplayName))
            {
                Ensure(TitleSize * 2);
                _graphics.DrawString(report.DisplayName, _titleFont, XBrushes.Black, new XPoint(Margin, _y + TitleSize));
                _y += TitleSize * 2;
            }

            var items = Items(report.DataSource).ToList();
            // A list is drawn as a table only when every item has nothing but plain properties,
            // and the columns come from the first item's properties.
            if (items.Count > 0 && items.All(IsRow))
            {
                WriteTable(items);
            }
            else
            {
                foreach (var item in items)
                {
                    WriteItem(item);
                }
            }

            foreach (var subreport in report.GetSubreports())
            {
                if (subreport?.ReportSource != null)
                {
                    // Each subreport follows a blank line and is written by the same writer, so it
                    // continues on the current page.
                    _y += LineHeight;
                    Write(subreport.ReportSource);
                }
            }
        }

        public void Save(string path)
        {
            _graphics?.Dispose();
            _graphics = null;
            _document.Save(path);
        }

        public void Dispose()
        {
            _graphics?.Dispose();
            _document.Dispose();
            foreach (var image in _images)
            {
                image.Dispose();
            }
        }

        private static IEnumerable<object> Items(object dataSource)
        {
            if (dataSource == null)
            {
                return Enumerable.Empty<object>();
            }

            if (dataSource is IEnumerable list && !(dataSource is string))
            {
                return list.Cast<object>().Where(i => i != null);
            }

            return new[] { dataSource };
        }

        private static IEnumerable<PropertyInfo> Properties(object item)
        {
            return item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.MetadataToken);
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static bool IsRow(object item)
        {
            return Properties(item).All(p => IsPlain(p.PropertyType));
        }

        private void WriteItem(object item)
        {
            foreach (var property in Properties(item))
            {
                var value = property.GetValue(item);
                if (value == null)
                {
                    continue;
                }

                if (value is System.Drawing.Image image)
                {
                    WriteImage(image);
                }
                else if (IsPlain(property.PropertyType))
                {
                    var text = Convert.ToString(value);
                    if (text.Length == 0)
                    {
                        continue;
                    }

                    Ensure(LineHeight);
                    _graphics.DrawString(property.Name + ":", _boldFont, XBrushes.Black, new XPoint(Margin, _y + FontSize));
                    _graphics.DrawString(text, _font, XBrushes.Black, new XPoint(Margin + Width * 0.35, _y + FontSize));
                    _y += LineHeight;
                }
            }
        }

        private void WriteTable(IList<object> rows)
        {
            var columns = Properties(rows[0]).ToList();
            var columnWidth = Width / columns.Count;

            void WriteRow(IEnumerable<string> cells, XFont font)
            {
                Ensure(LineHeight);
                var x = Margin;
                foreach (var cell in cells)
                {
                    _graphics.DrawString(cell ?? string.Empty, font, XBrushes.Black,
                        new XRect(x, _y, columnWidth - 2, LineHeight), XStringFormats.TopLeft);
                    x += columnWidth;
                }

                _y += LineHeight;
            }

            WriteRow(columns.Select(c => c.Name), _boldFont);
            foreach (var row in rows)
            {
                WriteRow(columns.Select(c => Convert.ToString(c.GetValue(row))), _font);
            }
        }

        private void WriteImage(System.Drawing.Image image)
        {
            var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            var pdfImage = XImage.FromStream(stream);
            _images.Add(pdfImage);
            // The image and its stream stay open until Dispose, which comes after Save has written
            // the document.
            _images.Add(stream);

            var width = Math.Min(Width, pdfImage.PointWidth);
            // For example, a 1000×500 pt image on an A4 page (515 pt wide inside the margins) is
            // drawn at 515×257.5 pt.
            var height = pdfImage.PointWidth > 0 ? width * pdfImage.PointHeight / pdfImage.PointWidth : 0;
            var maxHeight = _page.Height.Point - 2 * Margin;
            if (height > maxHeight)
            {
                width *= maxHeight / height;
                height = maxHeight;
            }

            Ensure(height + LineHeight);
            _graphics.DrawImage(pdfImage, Margin, _y, width, height);
            _y += height + LineHeight;
        }

        private void Ensure(double height)
        {
            // Anything that would pass the bottom margin starts on a new page, at the top margin.
            if (_y + height > _page.Height.Point - Margin)
            {
                NewPage();
            }
        }

        private void NewPage()
        {
            _graphics?.Dispose();
            _page = _document.AddPage();
            _graphics = XGraphics.FromPdfPage(_page);
            _y = Margin;
        }

        /// <summary>
        /// Every family resolves to the Segoe WP faces in PDFsharp's PdfSharp.WPFonts.
        /// </summary>
        private sealed class EmbeddedFontResolver : IFontResolver
        {
            public const string FamilyName = "Segoe WP";

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(isBold ? "SegoeWPBold" : "SegoeWP");
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWPBold"
                    ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold
                    : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
            }
        }
    }
}
