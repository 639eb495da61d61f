/*
 * Keeps the window's command and key bindings in step with an observable collection of
 * accelerators, and closes the ribbon backstage after a backstage button is clicked.
 * FollowAccelerators binds the current items, then follows collection changes through Add and
 * Remove, which use _accelerators to remove exactly the bindings each accelerator produced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.Shell.DevExpress
{
    public partial class ShellWindow : Window
    {
        /// <summary>
        /// Key is null when the accelerator has no gesture.
        /// </summary>
        private readonly Dictionary<Accelerator, (CommandBinding Binding, KeyBinding Key)> _accelerators = new Dictionary<Accelerator, (CommandBinding, KeyBinding)>();

        public ShellWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window handles the accelerators' routed commands, now and as they come and go.
        /// </summary>
        internal void FollowAccelerators(ObservableCollection<Accelerator> accelerators)
        {
            // Items already in the collection are bound before subscribing, so they get bindings
            // too.
            foreach (var accelerator in accelerators)
            {
                Add(accelerator);
            }

            accelerators.CollectionChanged += (s, e) =>
            {
                // A Reset carries no old items, so every tracked accelerator is unbound and the
                // current contents are bound again; the keys are copied first because Remove
                // changes the dictionary being enumerated.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var accelerator in new List<Accelerator>(_accelerators.Keys))
                    {
                        Remove(accelerator);
                    }

                    foreach (var accelerator in accelerators)
                    {
                        Add(accelerator);
                    }

                    return;
                }

                // Replace reports both lists, so old bindings are removed before the new ones are
                // added.
                if (e.OldItems != null)
                {
                    foreach (Accelerator accelerator in e.OldItems)
                    {
                        Remove(accelerator);
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (Accelerator accelerator in e.NewItems)
                    {
                        Add(accelerator);
                    }
                }
            };
        }

        private void Add(Accelerator accelerator)
        {
            // The target is read once here, and the binding keeps calling this instance.
            var target = accelerator.Sink.Target;
            var binding = new CommandBinding(accelerator.Sink.Command,
                (s, e) => target.Execute(e.Parameter),
                (s, e) => e.CanExecute = target.CanExecute(e.Parameter));
            CommandBindings.Add(binding);
            KeyBinding key = null;
            // Without a gesture only the command binding is added.
            if (accelerator.Gesture != null)
            {
                key = new KeyBinding(accelerator.Sink.Command, accelerator.Gesture);
                InputBindings.Add(key);
            }

            _accelerators[accelerator] = (binding, key);
        }

        private void Remove(Accelerator accelerator)
        {
            // Accelerators that were never added are ignored.
            if (!_accelerators.TryGetValue(accelerator, out var bindings)) return;
            CommandBindings.Remove(bindings.Binding);
            if (bindings.Key != null)
            {
                InputBindings.Remove(bindings.Key);
            }

            _accelerators.Remove(accelerator);
        }

        private void OnBackstageButtonClick(object sender, RoutedEventArgs e)
        {
            // Only clicks from elements bound to a backstage button close the backstage, and only
            // while the window's content is the ribbon host.
            if ((sender as FrameworkElement)?.DataContext is BackstageButtonViewModel
                && (DataContext as ViewModels.WindowViewModel)?.Content is RibbonHostViewModel host)
            {
                host.Backstage.IsOpen = false;
            }
        }
    }
}
