using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// A group of the options backstage tab: one choice among its options.
    /// </summary>
    public abstract class OptionsGroupViewModel<T> : ViewModelBase
    {
        private OptionDescriptor<T> _selectedOption;

        protected OptionsGroupViewModel(IReadOnlyList<OptionDescriptor<T>> options)
        {
            Options = options;
        }

        public IReadOnlyList<OptionDescriptor<T>> Options { get; }

        public OptionDescriptor<T> SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (UpdateProperty(ref _selectedOption, value) && value != null)
                {
                    OnOptionSelected(value.Option);
                }
            }
        }

        protected abstract void OnOptionSelected(T option);

        /// <summary>
        /// Selects the option whose value matches, without acting on it.
        /// </summary>
        protected void ShowSelected(System.Func<T, bool> matches)
        {
            var option = Options.FirstOrDefault(o => matches(o.Option));
            UpdateProperty(ref _selectedOption, option, nameof(SelectedOption));
        }
    }
}
