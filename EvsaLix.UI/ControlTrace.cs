using System.Windows;

namespace EvsaLix.UI
{
    /// <summary>
    /// An id set on a control to name it in trace output; a control without one is not traced.
    /// </summary>
    public static class ControlTrace
    {
        public static readonly DependencyProperty TraceIdProperty =
            DependencyProperty.RegisterAttached("TraceId", typeof(string), typeof(ControlTrace), new PropertyMetadata(null));

        public static string GetTraceId(DependencyObject element) => (string)element.GetValue(TraceIdProperty);

        public static void SetTraceId(DependencyObject element, string value) => element.SetValue(TraceIdProperty, value);
    }
}
