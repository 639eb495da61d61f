namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// A choice among options shown as text, such as units offered in a list.
    /// </summary>
    public class OptionListViewModel : ViewModelBase
    {
        private string _selectedOption;

        /// <summary>
        /// The option chosen.
        /// </summary>
        public string SelectedOption
        {
            get => _selectedOption;
            set => UpdateProperty(ref _selectedOption, value);
        }
    }
}
