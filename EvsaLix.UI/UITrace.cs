using EvsaLix.Diagnostics;

namespace EvsaLix.UI
{
    /// <summary>
    /// Trace sources of the user interface; Builder traces the building and loading of the UI
    /// (loaders, load tasks).
    /// </summary>
    public static class UITrace
    {
        static UITrace()
        {
            Builder = new TraceHelper(new System.Diagnostics.TraceSource("EvsaLix.UI.Builder.Trace"));
        }

        public static TraceHelper Builder { get; }
    }
}
