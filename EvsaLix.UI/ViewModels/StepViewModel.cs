namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// One step of a wizard, made by an <see cref="IStepFactory"/>.
    /// </summary>
    public abstract class StepViewModel : ViewModelBase
    {
        private string _name;
        private bool _isActive;
        private bool _isComplete;

        /// <summary>
        /// The step's name as the user sees it.
        /// </summary>
        public string Name
        {
            get => _name;
            protected set => UpdateProperty(ref _name, value);
        }

        /// <summary>
        /// Whether the step is the one the user is on now.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => UpdateProperty(ref _isActive, value);
        }

        /// <summary>
        /// Whether the user has finished the step.
        /// </summary>
        public bool IsComplete
        {
            get => _isComplete;
            set => UpdateProperty(ref _isComplete, value);
        }
    }
}
