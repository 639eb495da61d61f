namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Makes the steps of a wizard: each step as the composition registered it, so a step
    /// registered once is the same step wherever it is asked for.
    /// </summary>
    public interface IStepFactory
    {
        T BuildStep<T>() where T : StepViewModel;
    }
}
