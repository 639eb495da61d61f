// Stands in for ReactiveUI.Events.WPF: Events() on a WPF element gives its events as observables.
using System.Reactive.Linq;
using System.Windows.Input;

namespace System.Windows
{
    public static class EventsMixin
    {
        public static FrameworkElementEvents Events(this FrameworkElement item)
        {
            return new FrameworkElementEvents(item);
        }
    }

    /// <summary>
    /// Each property is a new observable that adds its handler on subscribe and removes it on
    /// dispose; it yields the event arguments.
    /// </summary>
    public class FrameworkElementEvents
    {
        private readonly FrameworkElement _data;

        public FrameworkElementEvents(FrameworkElement data)
        {
            _data = data;
        }

        /// <summary>
        /// This stub gives only seven of the element's events as observables; ReactiveUI.Events.WPF
        /// offers one for every event of FrameworkElement and its base classes.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter =>
            Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(h => _data.MouseEnter += h, h => _data.MouseEnter -= h)
                      .Select(x => x.EventArgs);

        public IObservable<MouseEventArgs> MouseLeave =>
            Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(h => _data.MouseLeave += h, h => _data.MouseLeave -= h)
                      .Select(x => x.EventArgs);

        public IObservable<MouseEventArgs> PreviewMouseMove =>
            Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(h => _data.PreviewMouseMove += h, h => _data.PreviewMouseMove -= h)
                      .Select(x => x.EventArgs);

        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _data.PreviewMouseLeftButtonDown += h, h => _data.PreviewMouseLeftButtonDown -= h)
                      .Select(x => x.EventArgs);

        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _data.PreviewMouseLeftButtonUp += h, h => _data.PreviewMouseLeftButtonUp -= h)
                      .Select(x => x.EventArgs);

        public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
            Observable.FromEventPattern<MouseWheelEventHandler, MouseWheelEventArgs>(h => _data.PreviewMouseWheel += h, h => _data.PreviewMouseWheel -= h)
                      .Select(x => x.EventArgs);

        public IObservable<SizeChangedEventArgs> SizeChanged =>
            Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(h => _data.SizeChanged += h, h => _data.SizeChanged -= h)
                      .Select(x => x.EventArgs);
    }
}
