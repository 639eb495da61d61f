namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// One step of a wizard, made by an <see cref="IStepFactory"/>.
    /// </summary>
    public abstract class StepViewModel : ViewModelBase
    {
        private string _name;

        /// <summary>
        /// The step's name as the user sees it.
        /// </summary>
        public string Name
        {
            get => _name;
            protected set => UpdateProperty(ref _name, value);
        }
    }
}
