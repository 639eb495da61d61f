/*
 * Holds one result column's field, header, sort order, width and visibility state. Width is
 * coerced so values below the minimum become the minimum. ActualIsVisible is derived and is true
 * only when IsEnabled and IsVisible are both true. Enable, Disable and ToggleCommand share one
 * lock, and none of them changes IsEnabled while AllowToggle is false.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvsaLix.UI.ViewModels;
using EvsaLix.Extensions.ValueTypes;
using ReactiveUI;

namespace EvsaLix.UI.Results
{
    public class ResultColumnViewModel : ViewModelBase
    {
        public const int MIN_COLUMN_WIDTH = 60;

        /// <summary>
        /// Monitor locks are reentrant, so the toggle can hold this lock while calling Enable or
        /// Disable, which take it again, without deadlocking.
        /// </summary>
        private readonly object _gate = new object();
        private readonly ReadOnlyProperty<bool> _actualIsVisible;

        private bool _allowToggle;
        private string _field;
        private string _header;
        private bool _isEnabled;
        private bool _isVisible;
        private SortOrder _sortOrder;
        private double _width;

        public ResultColumnViewModel()
        {
            ToggleCommand = ReactiveCommand.CreateFromTask(async token =>
            {
                // The flip runs on the thread pool, and the token only stops it if cancellation
                // comes before the work starts.
                await Task.Run(() =>
                {
                    lock (_gate)
                    {
                        if (IsEnabled)
                        {
                            Disable();
                        }
                        else
                        {
                            Enable();
                        }
                    }
                }, token).ConfigureAwait(false);
            });

            // NaN is passed through unchanged, 40 becomes 60, and 80 stays 80.
            this.CoerceProperty(x => x.Width, v => double.IsNaN(v) || v >= MIN_COLUMN_WIDTH ? v : MIN_COLUMN_WIDTH);
            // CombineLatest emits only after both properties have produced a value. After that,
            // enabled true with visible false yields false.
            _actualIsVisible =
                this.GetReadOnlyProperty(x => x.ActualIsVisible, this.WhenAnyValue(x => x.IsEnabled).CombineLatest(this.WhenAnyValue(x => x.IsVisible), (enabled, visible) => enabled && visible))
                    .DisposeWith(this);
            // IsEnabled keeps its default of false here, so ActualIsVisible stays false until
            // Enable is called.
            IsVisible = true;
            AllowToggle = true;
            Width = MIN_COLUMN_WIDTH;
        }

        public ReactiveCommand<Unit, Unit> ToggleCommand { get; }

        public string Id { get; set; }

        public SortOrder SortOrder
        {
            get => _sortOrder;
            set => UpdateProperty(ref _sortOrder, value);
        }

        public string Field
        {
            get => _field;
            set => UpdateProperty(ref _field, value);
        }

        public string Header
        {
            get => _header;
            set => UpdateProperty(ref _header, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public bool ActualIsVisible => _actualIsVisible.Value;

        public bool AllowToggle
        {
            get => _allowToggle;
            set => UpdateProperty(ref _allowToggle, value);
        }

        public double Width
        {
            get => _width;
            set => UpdateProperty(ref _width, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            // The setter is private so that only Enable and Disable can change it, which keeps the
            // AllowToggle check in force.
            private set => UpdateProperty(ref _isEnabled, value);
        }

        public void Disable()
        {
            lock (_gate)
            {
                // The call is ignored without any signal, and IsEnabled keeps its current value.
                if (!AllowToggle)
                {
                    return;
                }

                IsEnabled = false;
            }
        }

        public void Enable()
        {
            lock (_gate)
            {
                if (!AllowToggle)
                {
                    return;
                }

                IsEnabled = true;
            }
        }
    }
}
