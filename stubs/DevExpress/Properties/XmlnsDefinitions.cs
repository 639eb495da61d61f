// Stands in for the XAML namespace of the DevExpress WPF charts, so XAML can name the chart
// stand-ins by it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]
